/*
 * Text formatting helpers for the UI: localized fallbacks and format strings, abbreviated counts,
 * a regex that strips version-like digit runs, and durations rendered through localized patterns.
 * FormatSeconds, FormatDuration and FormatSecondsAs all funnel into FormatDurationAs. That method
 * picks a unit band from the TimeSpan and then a pattern from the requested format. The helpers
 * share no mutable state; only the compiled version regex is held statically.
 */
using System;
using System.Text.RegularExpressions;


public sealed class TextHelper
{
	public enum DurationFormat
	{
		Completed,
		CompletedSingle,
		CompletedSingleFull,
		CompletedShort,
		Short,
		Compact,
		Full,
		Shortened,
		Medium,
		MDHM,
		Default,
		Long,
		S,
		SHOW_IN_SECONDS
	}

	/// <summary>
	/// Matches an optional digits-and-dot prefix, a digit run and an optional dot-and-digits
	/// suffix, with any dots or underscores on either side; for example, "v1.2.3a" loses "1.2.3"
	/// and becomes "va".
	/// </summary>
	private static Regex versionStripper = new Regex( @"[\._]*(\d+\.)?(\d+)(\.\d+)?[\._]*" );

	public static string LocalizeOrDefault( string price )
	{
		// Null or empty input is replaced by the localized BuyItem text; anything else is returned
		// unchanged.
		if( String.IsNullOrEmpty( price ) )
		{
			price = Localization.Get( "BuyItem" );
		}

		return price;
	}

	public static bool MatchesFilter( string a )
	{
		// The pattern comes from the current settings and is compiled again on every call,
		// case-insensitively.
		System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex( GameSettings2.Current.ReportPortalUrl , System.Text.RegularExpressions.RegexOptions.IgnoreCase );
		
		return( regex.IsMatch( a ) );
	}
	
	public static string StripFilteredWords( string a )
	{
		return versionStripper.Replace( a, String.Empty );
	}

	public static string FormatLocalized( string str, params object[] prams )
	{
        // The key is localized first, and the result is used as the format string for the
        // arguments.
        return String.Format( Localization.Get( str ), prams );
    }
    
    public static string FormatCount( long count )
    {
        // Values up to and including 1000 keep the grouped "n0" form, since each threshold is a
        // strict greater-than. 1500 becomes 1.5 followed by the localized thousand suffix, and
        // 2,340,000 becomes 2.34 with the million suffix. Negative counts never pass a threshold
        // and stay in "n0" form.
        string num = count.ToString( "n0" );
        
        if( count > 1000000000000 )
            num = String.Format( "{0:0.##}{1}", (float)count/(float)1000000000000, Localization.Get( "trillion_short" ) );
        else if( count > 1000000000 )
            num = String.Format( "{0:0.##}{1}", (float)count/(float)1000000000, Localization.Get( "billion_short" ) );
        else if( count > 1000000 )
            num = String.Format( "{0:0.##}{1}", (float)count/(float)1000000, Localization.Get( "million_short" ) );
        else if( count > 1000 )
            num = String.Format( "{0:0.##}{1}", (float)count/(float)1000, Localization.Get( "thousand_short" ) );
            
        return num;
    }

    public static string FormatSeconds( float sec )
    {
        return FormatDuration( TimeSpan.FromSeconds( sec ) );
    }

    public static string FormatDuration( TimeSpan ts )
    {
        return FormatDurationAs( ts, DurationFormat.Completed );
    }
    
    public static string FormatSecondsAs( float sec, DurationFormat fmt )
    {
        return FormatDurationAs( TimeSpan.FromSeconds( sec ), fmt );
    }

    public static string FormatDurationAs( TimeSpan ts, DurationFormat fmt )
    {
        // Formats other than Completed, CompletedSingle, CompletedSingleFull and CompletedShort
        // match no branch below and return this default TimeSpan string.
        var str = ts.ToString();
        // The band is chosen from the largest unit present. A year counts as 365 days and a month
        // as 30, so exactly 365 days falls into the month band as 12 months and 5 days.
        if( ts.Days > 365 )
        {
            if( fmt == DurationFormat.Completed )
            {
                // For 400 days, the leftover 35 days give one month, so the combined pattern gets
                // 1 and 1. For 390 days, the 25 leftover days give zero months and the single-year
                // pattern is used. The recursive call sees the same TimeSpan, so it lands in this
                // same band.
                if( ( ts.Days % 365 ) / 30 > 0 )
                    str = String.Format( Localization.Get( "time_y_m_combined" ), ts.Days / 365, (ts.Days % 365) / 30 );
                else
                    str = FormatDurationAs( ts, DurationFormat.CompletedSingle );
            }
            else if( fmt == DurationFormat.CompletedSingle )
            {
                str = String.Format( Localization.Get( "time_y_single" ), (ts.Days / 365) );
            }
            else if( fmt == DurationFormat.CompletedSingleFull )
            {
                // The Full variants pass a fractional double (here TotalDays / 365) rather than
                // the whole-unit integer.
                str = String.Format( Localization.Get( "time_y_single_full" ), (ts.TotalDays / 365) );
            }
            else if( fmt == DurationFormat.CompletedShort )
            {
                str = String.Format( Localization.Get( "time_y_single_short" ), (ts.Days / 365) );
            }
        }
        else if( ts.TotalDays > 30 )
        {
            if( fmt == DurationFormat.Completed )
            {
                if( (ts.Days % 30) > 0 )
                    str = String.Format( Localization.Get( "time_m_d_combined" ), ts.Days / 30, ts.Days % 30 );
                else
                    str = FormatDurationAs( ts, DurationFormat.CompletedSingle );
            }
            else if( fmt == DurationFormat.CompletedSingle )
            {
                str = String.Format( Localization.Get( "time_m_single" ), ts.Days / 30 );
            }
            else if( fmt == DurationFormat.CompletedSingleFull )
            {
                str = String.Format( Localization.Get( "time_m_single_full" ), ts.TotalDays / 30 );
            }
            else if( fmt == DurationFormat.CompletedShort )
            {
                str = String.Format( Localization.Get( "time_m_single_short" ), ts.Days / 30 );
            }
        }
        else if( ts.Days > 0 )
        {
            if( fmt == DurationFormat.Completed )
            {
                if( ts.Hours > 0 )
                    str = String.Format( Localization.Get( "time_d_h_combined" ), ts.Days, ts.Hours );
                else
                    str = FormatDurationAs( ts, DurationFormat.CompletedSingle );
            }
            else if( fmt == DurationFormat.CompletedSingle )
            {
                str = String.Format( Localization.Get( "time_d_single" ), ts.Days );
            }
            else if( fmt == DurationFormat.CompletedSingleFull )
            {
                str = String.Format( Localization.Get( "time_d_single_full" ), ts.TotalDays );
            }
            else if( fmt == DurationFormat.CompletedShort )
            {
                str = String.Format( Localization.Get( "time_d_single_short" ), ts.Days );
            }
        }
        else if( ts.Hours > 0 )
        {
            if( fmt == DurationFormat.Completed )
            {
                if( ts.Minutes > 0 )
                    str = String.Format( Localization.Get( "time_h_m_combined" ), ts.Hours, ts.Minutes );
                else
                    str = FormatDurationAs( ts, DurationFormat.CompletedSingle );
            }
            else if( fmt == DurationFormat.CompletedSingle )
            {
                str = String.Format( Localization.Get( "time_h_single" ), ts.Hours );
            }
            else if( fmt == DurationFormat.CompletedSingleFull )
            {
                str = String.Format( Localization.Get( "time_h_single_full" ), ts.TotalHours );
            }
            else if( fmt == DurationFormat.CompletedShort )
            {
                str = String.Format( Localization.Get( "time_h_single_short" ), ts.Hours );
            }
        }
        else if( ts.Minutes > 0 )
        {
            if( fmt == DurationFormat.Completed )
            {
                if( ts.Seconds > 0 )
                    str = String.Format( Localization.Get( "time_m_s_combined" ), ts.Minutes, ts.Seconds );
                else
                    str = FormatDurationAs( ts, DurationFormat.CompletedSingle );
            }
            else if( fmt == DurationFormat.CompletedSingle )
            {
                str = String.Format( Localization.Get( "time_m_single" ), ts.Minutes );
            }
            else if( fmt == DurationFormat.CompletedSingleFull )
            {
                str = String.Format( Localization.Get( "time_m_single_full" ), ts.TotalMinutes );
            }
            else if( fmt == DurationFormat.CompletedShort )
            {
                str = String.Format( Localization.Get( "time_m_single_short" ), ts.Minutes );
            }
        }
        else
        {
            // Reached for any span under one minute, including zero and negative spans. Only whole
            // seconds are passed, so 0.4 seconds renders as 0, and Completed and CompletedSingle
            // share the same pattern here.
            if( fmt == DurationFormat.Completed )
                str = String.Format( Localization.Get( "time_s_single" ), ts.Seconds );
            else if( fmt == DurationFormat.CompletedSingle )
                str = String.Format( Localization.Get( "time_s_single" ), ts.Seconds );
            else if( fmt == DurationFormat.CompletedSingleFull )
                str = String.Format( Localization.Get( "time_s_single_full" ), ts.Seconds );
            else if( fmt == DurationFormat.CompletedShort )
                str = String.Format( Localization.Get( "time_s_single_short" ), ts.Seconds );
        }

        return str;
    }
}
