/*
 * Scrolling text tied to a time window; it counts only when the text is non-empty and the period
 * exists and is valid.
 */
using System;

public class MarqueeInfo
{
	public string marquee = string.Empty;
	public TimePeriod period = null;
	
	public bool IsValid()
	{
		return !string.IsNullOrEmpty(marquee) && period != null && period.IsValid();
	}
	
	public bool IsInTime(DateTime now)
	{
		return IsValid() && period.IsInTime(now);
	}
}
