/*
 * Turns a unit's stored latitude and longitude strings into a Location and formats the distance
 * from the device to that unit as text. Distance needs the unit's coordinates, a granted
 * when-in-use permission and a device fix, and returns an empty string if any of them is missing.
 * The device position comes from GetMyPosition, which caches the last fix in App.Current for one
 * minute and lets concurrent callers share one pending lookup. AskForMyPositionAtStartup explains
 * the need and then requests the permission, but only when it is not yet granted.
 */
using Xamarin.Essentials;
using System;
using System.Globalization;

namespace App2
{
    public static class PositionHelper
    {
        public static Location Position(this _WELVOTRO.MobileCommon.Unit unit)
        {
            if (string.IsNullOrWhiteSpace(unit.Latitude))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(unit.Longitude))
            {
                return null;
            }

            // Commas become dots before parsing with the invariant culture, so "59,33" and "59.33"
            // both give 59.33 whatever the device culture is.
            string latStr = AppHelper.TrimCrap(unit.Latitude.Replace(',', '.'));
            string lonStr = AppHelper.TrimCrap(unit.Longitude.Replace(',', '.'));

            double latDouble;
            // A coordinate that fails to parse yields null, the same as a blank one.
            if (!Double.TryParse(latStr, NumberStyles.Any, CultureInfo.InvariantCulture, out latDouble))
            {
                return null;
            }

            double lonDouble;
            if (!Double.TryParse(lonStr, NumberStyles.Any, CultureInfo.InvariantCulture, out lonDouble))
            {
                return null;
            }
            // http://forums.xamarin.com/discussion/45876/why-mono-coordinate-parsing-of-locations-returned-by-geolocator-fails
            // Location does not parse positions in say French (comma decimal separator). So we do the parse here instead.
            Location pos = new Location(latDouble, lonDouble);

            return pos;
        }


        /// <summary>
        /// Kollar om positionstjänsten kan användas.
        /// </summary>
        private async static System.Threading.Tasks.Task<bool> IsLocationAvailable()
        {
            // Only checks the permission and never asks for it; any exception during the check
            // counts as unavailable.
            try
            {
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                return (status == PermissionStatus.Granted);                
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Ger avståndet i text som "xx m" eller "xx km"
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<string> Distance(this _WELVOTRO.MobileCommon.Unit unit)
        {
            Location unitpos = unit.Position();
            if (unitpos == null)
            {
                return "";
            }

            bool dely = await IsLocationAvailable();
            if (dely == false)
            {
                return "";
            }

            Location mypos = await GetMyPosition();

            if (mypos == null)
            {
                return "";
            }

            // Gives the straight-line distance between the two fixes, in kilometres.
            double distInKm = Location.CalculateDistance(mypos, unitpos, DistanceUnits.Kilometers);

            // Under 1 km the text is whole metres, e.g. 0.4567 km gives "457m". From 1 km up it
            // has one decimal, e.g. 2.36 gives "2.4km". Both use the current culture, so the
            // decimal mark may be a comma.
            if (distInKm < 1)
            {
                return string.Format("{0:0}", (distInKm*1000)) + "m";
            }
            return string.Format("{0:0.0}", distInKm) + "km";
        }

        /// <summary>
        /// Vid start så ba användaren om positionen om inte info hämtats tidigare.
        /// </summary>
        public async static System.Threading.Tasks.Task AskForMyPositionAtStartup()
        {
            bool dely = await IsLocationAvailable();
            if (dely == false)
            {
                // The permission request runs only after the user dismisses this alert.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Åtkomst position", "För att visa avstånd till enheter krävs åtkomst till din position", "OK");
                var location = await AppHelper.RequestAsync_Fixed<Permissions.LocationWhenInUse>();
            }
        }

        /// <summary>
        /// Hämta information om aktuell position
        /// </summary>
        /// <returns>Location eller null om positionstjänsten ej är påslagen eller finns</returns>
        public async static System.Threading.Tasks.Task<Location> GetMyPosition()
        {
            // A fix younger than one minute is reused, e.g. one fetched at 10:00:00 serves calls
            // until 10:01:00. A cached null, meaning the last lookup found no position, also
            // counts and returns null within that minute.
            if (App.Current.CurrentPositionLastFetched.HasValue)
            {
                if (App.Current.CurrentPositionLastFetched.Value.AddMinutes(1) > DateTime.Now)
                {
                    if (App.Current.CurrentPosition == null)
                    {
                        return null;
                    }
                    else
                    {
                        // Builds a new Location, so callers never receive the cached instance
                        // itself.
                        return new Location(App.Current.CurrentPosition.Latitude, App.Current.CurrentPosition.Longitude);
                    }
                }
            }


            // A lookup starts only when none exists or the last one has finished. Callers that
            // arrive while one is pending await that same task instead of starting another.
            if (App.Current.CurrentPositionLastFetchedTask == null || App.Current.CurrentPositionLastFetchedTask.IsCompleted == true)
            {
                // Medium accuracy with a two-second timeout keeps the wait short.
                GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(2));
                App.Current.CurrentPositionLastFetchedTask = Geolocation.GetLocationAsync(request);   
            }

            Location location = null;

            try
            {                
                location = await App.Current.CurrentPositionLastFetchedTask;

                // The cache and its timestamp change only when the lookup returns, including with
                // null. After an exception they stay as they were, and the failed task counts as
                // completed, so the next call starts a new lookup.
                App.Current.CurrentPosition = location == null ? null : new Location(location.Latitude, location.Longitude);

                App.Current.CurrentPositionLastFetched = DateTime.Now;
            }
            catch (FeatureNotSupportedException)
            {
                // Handle not supported on device exception
            }
            catch (FeatureNotEnabledException)
            {
                // Handle not enabled on device exception
            }
            catch (PermissionException)
            {
                // Handle permission exception
            }
            catch (Exception)
            {
                // Unable to get location
            }
            // Returns the lookup's own object, or null when it found nothing or threw.
            return location;
        }
    }
}
