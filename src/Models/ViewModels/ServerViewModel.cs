/*
 * Presents one server in the server list: its tags, favorite state, city name in the current
 * language, selection, and an on-demand ping shown as up to three lit candles. Commands drive the
 * work. SelectServerCommand either selects the server or, for a premium server, raises
 * PremiumServerClicked. FavoriteCommand writes the flag through the server repository and then to
 * the model and the view. PingCommand pings DisplayIp and grades the result. SelectionChanged
 * reports a selection upward, and LocationViewModel forwards it.
 */
using CalmeRel.Commands;
using CalmeRel.Models.API;
using CalmeRel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using API = CalmeRel.Models.API;

namespace CalmeRel.Models.ViewModels
{
    public class ServerViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<ServerViewModel> SelectionChanged;
        public event Action PremiumServerClicked;


        public void RaisePropertyChanged([CallerMemberName] string callerName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(callerName));
        }

        private readonly IServerRepository _serverRepository;

        public ServerViewModel(IServer server)
        {
            // Tags gets its own collection, filled from the server's list, so later changes to the
            // model's list do not show here.
            Tags = new ObservableCollection<API.Tag>();
            Server = server;
            IsHidden = server.IsHidden;
            IsPremiumServer = server.IsPremiumServer;
            if (!server.Tags.IsNullOrEmpty())
                Tags.AddRange(server.Tags);

            IsFavorited = server.IsFavorited;

            // Set directly because IsPingIdle has no notifying setter of its own; the IsPinging
            // setter keeps it in step from then on.
            IsPingIdle = true;

            // Resolved from the application's service provider instead of being passed in, so
            // App.ServiceProvider must be built before any server view model is created.
            _serverRepository = App.ServiceProvider.GetService<IServerRepository>();


            PingCommand = new RelayCommand(SendPing);
            FavoriteCommand = new RelayCommand(ToggleFavorite);
            SelectServerCommand = new RelayCommand(SelectServer);
        }

        private void SelectServer(object parameter)
        {

            if (IsPremiumServer)
            {
                PremiumServerClicked?.Invoke();
            }
            else
                IsSelected = true;
        }

        private void ToggleFavorite(object parameter)
        {
            // The parameter must be a boxed bool holding the new favorite state; anything else
            // throws on the cast.
            var isFav = (bool)parameter;

            // The repository is written first, so the model and the view change only after the
            // update returns without throwing.
            var entity = _serverRepository.FindById(Server.Id);

            entity.IsFavorited = isFav;

            _serverRepository.Update(entity);

            Server.IsFavorited = isFav;
            IsFavorited = isFav;
        }

        private async void SendPing(object parameter)
        {

            // Guards against overlapping pings from repeated clicks.
            if (IsPinging)
                return;

            IsPingFaulted = false;
            IsPinging = true;

            PingReply reply = null;

            try
            {
                using var ping = new Ping();
                // Waits at most 2000 ms; a timeout returns a non-success status, while any
                // exception leaves reply null.
                reply = await ping.SendPingAsync(Server.DisplayIp, 2000);
            }
            catch
            {
            }

            IsPinging = false;
            // All candles go dark before grading, so an earlier result never lingers.
            Candle1On = false;
            Candle2On = false;
            Candle3On = false;

            if (reply == null || reply.Status != IPStatus.Success)
            {
                PingRoundtripTime = null;
                IsPingFaulted = true;
                return;
            }

            PingRoundtripTime = reply.RoundtripTime;
            Candle1On = true;


            // Grading by round-trip time: 60 ms lights three candles, 200 ms lights two and 400 ms
            // lights one; a failure lights none and sets IsPingFaulted.
            if (PingRoundtripTime <= 75)
            {
                Candle2On = true;
                Candle3On = true;
            }
            else if (PingRoundtripTime <= 250)
            {
                Candle2On = true;
            }
            
        }

        public IServer Server { get; set; }
        public ICommand PingCommand { get; set; }
        public ICommand FavoriteCommand { get; set; }

        public ICommand SelectServerCommand { get; set; }

        public string CityName
        {
            get
            {
                var lang = LanguageManager.CurrentLanguage.LanguageName;

                // Evaluated on every read from the current language, with no change notification
                // when the language switches.
                return lang == Languages.Persian ? Server.CityPersianName : Server.CityEnglishName;
            }

        }




        public ObservableCollection<API.Tag> Tags { get; set; }
        public bool IsPremiumServer { get; set; }


        private bool _isFavorited;
        public bool IsFavorited
        {
            get { return _isFavorited; }
            set {

                _isFavorited = value;

                RaisePropertyChanged();
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set {
                // Assignments on premium servers are ignored entirely, so such a server never
                // becomes selected and raises no event.
                if (IsPremiumServer)
                {

                }
                else
                {


                    _isSelected = value;

                    RaisePropertyChanged();

                    // Only a true value is reported upward; a deselection notifies bindings alone.
                    if (value)
                        SelectionChanged?.Invoke(this);
                }
            }
        }


        private bool _isHidden;
        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                _isHidden = value;

                RaisePropertyChanged();
            }
        }

        private bool _isPinging;
        public bool IsPinging
        {
            get { return _isPinging; }
            set {
                _isPinging = value;
                // IsPingIdle is kept as the inverse here and announced together with IsPinging.
                IsPingIdle = !value;

                RaisePropertyChanged();
                RaisePropertyChanged("IsPingIdle");
            }
        }

        public bool IsPingIdle { get; set;  }

        private Nullable<long> _pingRoundtripTime;
        public Nullable<long> PingRoundtripTime
        {
            get { return _pingRoundtripTime; }
            set {
                _pingRoundtripTime = value;
                RaisePropertyChanged();
            }
        }


        private bool _isPingFaulted;
        public bool IsPingFaulted
        {
            get { return _isPingFaulted; }
            set
            {
                _isPingFaulted = value;
                RaisePropertyChanged();
            }
        }

        private bool _candle1On;
        public bool Candle1On {
            get { return _candle1On; }
            set
            {
                _candle1On = value;
                RaisePropertyChanged("Candle1On");
            }
        }
        
        private bool _candle2On;
        public bool Candle2On
        {
            get { return _candle2On; }
            set
            {
                _candle2On = value;
                RaisePropertyChanged("Candle2On");
            }
        }
        
        private bool _candle3On;
        public bool Candle3On
        {
            get { return _candle3On; }
            set
            {
                _candle3On = value;
                RaisePropertyChanged("Candle3On");
            }
        }
        
    }
}
