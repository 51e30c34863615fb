/*
 * Part of the ChatView control that re-declares property-change notification, forwarding every
 * notification unchanged to the Xamarin.Forms base view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Transformations;
using FFImageLoading.Forms;
using MvvmHelpers;
using System.Net.Http;
using App2.Services;
using App2.ViewModels;
using App2.Effects;
using App2.Base.DataServices;
using App2.Base.Infrastructure;
using App2.Base.Dto;
using App2.Config;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using App2.Views.Common;
using App2.Interfaces;
using System.Web;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Plugin.Media;
using Plugin.Media.Abstractions;
using App2.Views.Controls;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatView : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Because of CallerMemberName, calling this with no argument from a property's setter
        /// passes that property's name automatically. An explicitly passed name, including null,
        /// goes to the base unchanged.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null) => base.OnPropertyChanged(propertyName);

    }

}
