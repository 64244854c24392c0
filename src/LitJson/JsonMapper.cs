/*
 * Mapper parse-state conditions plus exporter and importer delegates, as object-based internal and
 * typed public forms.
 */
namespace LitJson
{
	internal enum Condition 
	{
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}

	internal delegate void ExporterFunc(object obj, JsonWriter writer);
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

	internal delegate object ImporterFunc(object input);
    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);	
}
