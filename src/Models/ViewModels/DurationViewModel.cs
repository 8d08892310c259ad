/*
 * Splits a TimeSpan into hours, minutes and seconds and exposes each as two-digit text. Update
 * recomputes the three parts, and nothing raises change notifications.
 */
using CalmeRel;
using CalmeRel.Models.API;
using CalmeRel.Repositories;
using System;
using System.Runtime.CompilerServices;

namespace CalmeRel.Models.ViewModels
{
    public class DurationViewModel
    {
        public double Hours { get; set; }
        public int Minutes { get; set; }
        public int Seconds { get; set; }


        public string FormattedHours
        {
            get
            {
                return $"{Hours:00}";
            }
        }

        public string FormattedMinutes
        {
            get
            {
                return $"{Minutes:00}";
            }
        }

        public string FormattedSeconds
        {
            get
            {
                return $"{Seconds:00}";
            }
        }


        public DurationViewModel(TimeSpan timeSpan)
        {
            Update(timeSpan);
        }


        public void Update(TimeSpan timeSpan)
        {
            // Hours uses TotalHours so whole days fold in: 1 day 2 h 5 min 9 s gives 26, 5 and 9,
            // shown as 26, 05 and 09.
            Hours = Math.Floor(timeSpan.TotalHours);
            Minutes = timeSpan.Minutes;
            Seconds = timeSpan.Seconds;
        }
    }
}
