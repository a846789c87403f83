using System.Linq;
using TalviRen.CustomModels;

namespace TalviRen.Helper
{
    public static class BogoHelper
    {
        /// <summary>
        /// Buy one, get one: within each BOGO offer of the basket, lines are paired from the dearest and
        /// the cheaper line of each pair is free.
        /// </summary>
        public static void setItemtoBogoList()
        {
            foreach (var offer in StaticFields.CurrentOrder.OrderItems.Where(x => x.IsBogo == true).GroupBy(x => x.BogoId))
            {
                int i = 0;
                foreach (var line in offer.OrderByDescending(x => x.Price))
                {
                    line.Total = i++ % 2 == 0 ? line.Price * line.Qta : 0;
                }
            }
        }
    }
}
