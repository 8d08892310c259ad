/*
 * Presents one subscription plan, with the currency and the purchase link chosen by the current
 * language. Update fills each field from the plan and the page state, computes any discount for
 * that state, formats both prices and announces the changes. The constructor calls Update once and
 * wires OpenUrlCommand to start Url through Process.Start.
 */
using CalmeRel.Commands;
using CalmeRel.Libraries.Models.API;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace CalmeRel.Models.ViewModels
{
    public class PlanViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand OpenUrlCommand { get; set; }

        public PlanViewModel(Plan plan, PlansPageState state)
        {
            Update(plan, state);

            OpenUrlCommand = new RelayCommand((a) =>
            {
                OpenUrl();
            });
        }

        private void OpenUrl()
        {
            try
            {
                // Errors from Process.Start are caught and ignored, so a Url that cannot be opened
                // does nothing.
                Process.Start(Url);
            }
            catch
            {
            }
        }

        public void Update(Plan plan, PlansPageState state)
        {
            this.Id = plan.Id;
            this.Month = plan.Month;
            this.IsEnabled = plan.IsEnabled;

            // Reset on each call, so a plan without a discount for this state shows none.
            this.HasDiscount = false;

            var lang = LanguageManager.CurrentLanguage.LanguageName;

            // Persian uses the Iranian price and links; every other language uses the USD price
            // and the international links.
            this.OriginalPrice = lang == Languages.Persian ? plan.IrtPrice.Value : plan.UsdPrice.Value;
            this.FinalPrice = OriginalPrice;

            // Only the Purchase and Recharge states set Url and a discount; any other state keeps
            // the full price and leaves Url as it was.
            if (state == PlansPageState.Purchase)
            {
                this.Url = lang == Languages.Persian ? plan.IranPurchaseUrl : plan.InternationalPurchaseUrl;

                if (plan.PurchaseDiscountPercent > 0)
                {
                    this.HasDiscount = true;
                    // Example: a price of 200 with 15 percent off gives a discount of 30 and a
                    // FinalPrice of 170.
                    var discountAmount = OriginalPrice * (decimal)plan.PurchaseDiscountPercent / 100;
                    this.FinalPrice = OriginalPrice - discountAmount;
                }

            }
            else if (state == PlansPageState.Recharge)
            {
                this.Url = lang == Languages.Persian ? plan.IranRechargeUrl : plan.InternationalRechargeUrl;

                if (plan.RechargeDiscountPercent > 0)
                {
                    this.HasDiscount = true;
                    var discountAmount = OriginalPrice * (decimal)plan.RechargeDiscountPercent / 100;
                    this.FinalPrice = OriginalPrice - discountAmount;
                }
            }



            // For Persian, N0 gives a whole number with the current culture's grouping, followed
            // by a Persian currency word. Other languages use en-US currency format, so 170
            // becomes $170.00.
            if (lang == Languages.Persian)
            {
                this.FinalPriceFormatted = $"{FinalPrice:N0} تومان";
                this.OriginalPriceFormatted = $"{OriginalPrice:N0} تومان";
            }
            else
            {
                this.FinalPriceFormatted = FinalPrice.ToString("C", new CultureInfo("en-US"));
                this.OriginalPriceFormatted = OriginalPrice.ToString("C", new CultureInfo("en-US"));
            }

            // Id, Month and Url are set without notification.
            RaisePropertyChanged("IsEnabled");
            RaisePropertyChanged("HasDiscount");
            RaisePropertyChanged("OriginalPrice");
            RaisePropertyChanged("FinalPrice");
            RaisePropertyChanged("FinalPriceFormatted");
            RaisePropertyChanged("OriginalPriceFormatted");

        }



        public System.Nullable<long> Id { get; set; }
        public int Month { get; set; }
        public string Url { get; set; }
        public bool HasDiscount { get; set; }
        public bool IsEnabled { get; set; }
        public decimal OriginalPrice { get; set; }
        public decimal FinalPrice { get; set; }
        public string FinalPriceFormatted { get; set; }
        public string OriginalPriceFormatted { get; set; }

        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }
    }
}
