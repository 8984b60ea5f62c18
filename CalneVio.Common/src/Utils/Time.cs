/*
 * Turns a duration in seconds into localized text such as hours and minutes. The duration is first
 * rounded to a step that grows with its length. Rounding uses the TimeSpan Round extension, which
 * moves to the nearest multiple of the step.
 */
using System;
using System.Text;
using CalneVio.Common.Resources;

namespace CalneVio.Common.Utils
{
  public class Time
  {
    public static string FormatDuration(double durationInSeconds)
    {
      var duration = GetRoundedDuration(durationInSeconds);

      var displayString = new StringBuilder();

      // Example: 3725 s is between one and two hours, so it rounds to 15-minute steps, giving 3600
      // s. That is formatted with the singular hour pattern, and no minutes are added because the
      // minute count is 0.
      if (duration.TotalHours >= 1) //then at least one hour
      {
        displayString.Append(string.Format((int)duration.TotalHours > 1 ? Language.Hours : Language.Hour, (int)duration.TotalHours));

        // The minutes part is appended only when it is greater than one.
        if (duration.Minutes > 1)
        {
          displayString.Append(string.Format(" {0} ", Language.And));
          displayString.Append(string.Format(Language.Minutes, duration.Minutes));
        }
      }
      else if(duration.TotalMinutes >= 1) //then less than one hour but at least one minute
      {       
        displayString.Append(string.Format(duration.Minutes > 1 ? Language.Minutes : Language.Minute, duration.Minutes));

        if (duration.Seconds > 1)
        {
          displayString.Append(string.Format(" {0} ", Language.And));
          displayString.Append(string.Format(Language.Seconds, duration.Seconds));
        }
      }
      else
      {
        // Durations below a minute use the singular pattern for 0 or 1 second.
        displayString.Append(string.Format(duration.Seconds > 1 ? Language.Seconds : Language.Second, duration.Seconds));
      }

      return displayString.ToString();
    }

    /// <summary>
    /// rounds the duration based on the time length
    /// </summary>
    /// <param name="durationInSeconds">duration in seconds</param>
    /// <returns>TimeSpan rounded to the duration base.</returns>
    public static TimeSpan GetRoundedDuration(double durationInSeconds)
    {
      var duration = TimeSpan.FromSeconds(durationInSeconds);
      TimeSpan roundSpan;

      // Steps: over 2 h uses 1 h, over 1 h uses 15 min, over 15 min uses 5 min, over 4 min uses 1
      // min, over 1 min uses 15 s, otherwise 5 s.
      if (duration.TotalHours > 2)
      {
        roundSpan = new TimeSpan(1, 0, 0);
      }
      else if (duration.TotalHours > 1)
      {
        roundSpan = new TimeSpan(0, 15, 0);
      }
      else if (duration.TotalMinutes > 15)
      {
        roundSpan = new TimeSpan(0, 5, 0);
      }
      else if (duration.TotalMinutes > 4)
      {
        roundSpan = new TimeSpan(0, 1, 0);
      }
      else if (duration.TotalMinutes > 1)
      {
        roundSpan = new TimeSpan(0, 0, 15);
      }
      else
      {
        roundSpan = new TimeSpan(0, 0, 5);
      }

      return duration.Round(roundSpan);
    }
  }

  public static class TimeSpanExtensions
  {
    public static TimeSpan Round(this TimeSpan baseSpan, TimeSpan roundSpan)
    {
      // Adding half a step, and then one tick, before integer division rounds to the nearest step
      // with exact halves going up. With a 5 s step, 67 s becomes 65 s, while 67.5 s and 68 s
      // become 70 s.
      long factor = ((baseSpan.Ticks + roundSpan.Ticks / 2 + 1) / roundSpan.Ticks);
      return TimeSpan.FromTicks(factor * roundSpan.Ticks);
    }
  }
}
