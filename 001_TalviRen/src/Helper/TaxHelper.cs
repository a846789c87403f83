/*
 * Computes the taxes for one order item from the current store's tax list, records each on the
 * item, and returns the same item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalviRen.CustomModels;


namespace TalviRen.Helper
{
    public class TaxHelper
    {
        public OD.Data.OrderItem AddItemTax(OD.Data.OrderItem orderItem)
        {
            try
            {
                // A NoTax of null or false both mean the item is taxed; only true skips taxing.
                if (true != orderItem.NoTax)
                {

                    var activeTaxes = StaticFields.CurrentStoreInfo.Taxes;
                    // Resetting first means a repeated call replaces earlier taxes instead of
                    // adding to them.
                    orderItem.TotalTax = 0;
                    orderItem.OrderItemTaxes = new List<CustomModels.OrderItemTax>();
                    // Only taxes whose ApplyToMenu is true apply; null counts as not applying.
                    foreach (var tax in activeTaxes.Where(x => true == x.ApplyToMenu))
                    {
                        // Percentage by default: a tax Amount of 20 on a total of 12.50 gives
                        // 2.50.
                        var itemTax = new CustomModels.OrderItemTax
                        {
                            Amount = ((double)orderItem.Total.Value * tax.Amount / 100),
                            TaxFactor = tax.Amount,
                            TaxId = tax.Id,
                            TaxName = tax.ChargeName,
                            TaxType = tax.ChargeType
                        };
                        // A flat tax uses its Amount as-is, for example 0.50 whatever the item
                        // total.
                        if (tax.ChargeType.ToLower() == "flat")
                        {
                            itemTax.Amount = tax.Amount;
                        }

                        orderItem.TotalTax += itemTax.Amount;
                        orderItem.OrderItemTaxes.Add(itemTax);
                    }
                }
                return orderItem;
            }
            catch (Exception)
            {

                // On an exception, the item comes back with whatever taxes were added before the
                // failure.
                return orderItem;
            }
        }
    }
}
