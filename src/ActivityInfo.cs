/*
 * Holds one activity's content and links, and reports whether it is running at a given moment by
 * passing the check to its TimePeriod, with a missing or invalid period counting as never active.
 */
using UnityEngine;

public class ActivityInfo
{
	public bool AppendUID = false;
	public string content = string.Empty;
	// period is valid time period
	public TimePeriod period = null;
	public string bannerURL = string.Empty;
	public string URL = string.Empty;

	public bool IsValid()
	{
		return period != null && period.IsValid();
	}

	public bool IsInTime(System.DateTime now)
	{
		if (!IsValid())
			return false;
		return period.IsInTime(now);
	}
}
