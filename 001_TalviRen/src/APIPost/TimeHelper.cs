/*
 * Turns a delivery-time text into a DateTime. The result is either a clock time today or tomorrow,
 * or a number of hours or minutes added to the order date. Text that fails to parse or matches no
 * form leaves orderDate as the result.
 */
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using TalviRen.CustomModels;
using TalviRen.SubPages;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using TalviRen.Helper;

namespace TalviRen.APIPost
{
	public class TimeHelper
	{
		public DateTime CalTime(string deliveryTime,DateTime orderDate)
		{
			DateTime Time=orderDate;
			try
			{
				int mins = 0, hrs = 0;
				// The AM/PM marker is read at positions 6 and 7, so a clock time must look like
				// "07:30 PM"; text shorter than eight characters throws here and falls back to
				// orderDate.
				string timeIdentifier = deliveryTime.Substring(6, 2);
				// Only the first five characters are read, with underscores removed and hr/mins
				// turned into h-h/m-m markers. For example, "2hr_15mins" gives "2hr_1", then
				// "2h-h1", which the hour branch reads as 2 hours.
				deliveryTime = deliveryTime.ToLower().Substring(0, 5).Replace("_", "").Replace("hr", "h-h").Replace("mins","m-m").Replace("minutes","m-m");
				if (deliveryTime.Contains(":"))
				{
					int hour = Convert.ToInt32(deliveryTime.Split(':')[0]);
					int min = Convert.ToInt32(deliveryTime.Split(':')[1]);
					// Converts 12-hour to 24-hour time: "07:30 PM" gives 19:30, "12:10 AM" gives
					// 00:10, and 12 PM stays 12.
					if (timeIdentifier.ToLower() == "pm" && hour < 12)
					{
						hour = hour + 12;
					}
					else if (timeIdentifier.ToLower() == "am" && hour == 12)
					{
						hour = 0;
					}
					DateTime preprationDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, min, 0);

                    // Clock times before 06:00 move to the next day, so "01:15 AM" gives tomorrow
                    // at 01:15; the date comes from DateTime.Now, not orderDate.
                    if (preprationDate.Hour <= 5)
					{
						preprationDate = preprationDate.AddDays(1);
					}
					Time= preprationDate;
				}
                else if (deliveryTime.Contains("m-m") && deliveryTime.Contains("h-h"))
                {
                    mins = Convert.ToInt32(deliveryTime.Replace("m-m", "M").Split('M')[0].Replace("h-h", "H").Split('H')[1]);
                    hrs = Convert.ToInt32(deliveryTime.Replace("m-m", "M").Split('M')[0].Replace("h-h", "H").Split('H')[0]);
                    Time= orderDate.AddHours(hrs).AddMinutes(mins);
                }
                else if (deliveryTime.Contains("m-m"))
                {
                    mins = Convert.ToInt32(deliveryTime.Replace("m-m", "M").Split('M')[0]);
                    Time = orderDate.AddMinutes(mins);
                }
                else if (deliveryTime.Contains("h-h"))
                {
                    hrs = Convert.ToInt32(deliveryTime.Replace("h-h", "H").Split('H')[0]);
                    Time= orderDate.AddHours(hrs);
                }

            }
            catch { }


            return Time;


		}
	}
}
