/*
 * Formats a TimeSpan as Portuguese text listing only the nonzero days, hours, minutes and seconds;
 * 1 day, 0 h, 5 min and 3 s gives "1 dias, 5 minutos, 3 segundos ", and a zero span gives an empty
 * string.
 */
using System;
using System.Linq;
using System.Text;

namespace DraroVio.UI
{
   public class YsTimeStamp
    {
      public string StringTimeStan(TimeSpan timeSpan)
        {
            StringBuilder builder = new StringBuilder();
            if (timeSpan.Days > 0)
            {
                builder.Append($"{timeSpan.Days.ToString()} dias, ");
            }

            if (timeSpan.Hours > 0)
            {
                builder.Append($"{timeSpan.Hours.ToString()} horas, ");
            }
            if (timeSpan.Minutes > 0)
            {
                builder.Append($"{timeSpan.Minutes.ToString()} minutos, ");
            }

            if (timeSpan.Seconds > 0 && timeSpan.Minutes < 60)
            {
                builder.Append($"{timeSpan.Seconds.ToString()} segundos ");
            }

            return builder.ToString();

        }
    }
}
