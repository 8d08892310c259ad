/*
 * Stores an IEntity plan record with a duration in months, purchase and recharge discount
 * percentages, two optional decimal prices, and separate international and Iran URLs for purchase
 * and recharge. IsEnabled defaults to true, so new instances start enabled.
 */
using CalmeRel.Models;
using System;

namespace CalmeRel.Libraries.Models.API
{
    public class Plan : IEntity
    {
        public long? Id { get; set; }

        public string Name { get; set; }

        public bool IsEnabled { get; set; } = true;

        public int Month { get; set; }

        public double PurchaseDiscountPercent { get; set; }

        public double RechargeDiscountPercent { get; set; }

        public decimal? UsdPrice { get; set; }

        public decimal? IrtPrice { get; set; }

        public string InternationalPurchaseUrl { get; set; }

        public string IranPurchaseUrl { get; set; }

        public string InternationalRechargeUrl { get; set; }

        public string IranRechargeUrl { get; set; }

        public DateTime? CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }
    }
}
