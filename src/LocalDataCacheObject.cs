/*
 * Property bag holding three string identifiers for local caching.
 */
using UnityEngine;

public class LocalDataCacheObject
{
    public string seqID { get; set; }
    public string deviceID { get; set; }
    public string publicID { get; set; }
}
