// Stand-in for the backend's settings and resident profiles: the settings (asked before login),
// the profiles, offers and offer guide, the push token, and wards added by their guardian.
using _WELVOTRO.MobileCommon;

namespace Backend
{
    public partial class State
    {
        /// <summary>The identity service's host is this server's, as the request reached it; "{host}" in a setting likewise.</summary>
        [Api(NoLogin = true)]
        public GetSettingsResponse GetSettings(Call c, object none)
        {
            var settings = Copy(Data.Settings);
            settings.GrandIDHost = c.BaseUrl + "/grandid";
            settings.SettingList.ForEach(m => m.Value = m.Value?.Replace("{host}", c.BaseUrl));
            return settings;
        }

        /// <summary>The posted personal number (a JSON string), else the subject: the logged-in resident or a ward.</summary>
        string Whose(Call c, string pnr)
        {
            pnr = string.IsNullOrEmpty(pnr) ? c.Subject : pnr;
            return pnr == c.Login || Resident(c.Login).Profile.ResidentProfileRelationList.Any(m => m.PersonalNumber == pnr) ? pnr : throw Error("Du kan inte se den personens uppgifter.");
        }

        [Api]
        public GetResidentProfileResponse GetResidentProfile(Call c, string personalNumber) => Resident(Whose(c, personalNumber)).Profile;

        [Api]
        public GetExtendedSettingsResponse GetExtendedSettings(Call c, string personalNumber) =>
            new GetExtendedSettingsResponse { OfferGroupList = Data.OfferGroups, OfferList = Data.Offers, GivenOfferList = Resident(Whose(c, personalNumber)).GivenOffers };

        [Api]
        public GetOfferGuideListResponse GetOfferGuideList(Call c, object none) => new GetOfferGuideListResponse { OfferGuideList = Data.OfferGuide };

        [Api]
        public SavePushNotificationTokenResponse SavePushNotificationToken(Call c, SavePushNotificationTokenRequest r)
        {
            if (string.IsNullOrWhiteSpace(r.PushNotificationToken))
                throw Error("Token saknas.");
            Resident(c.Login).PushTokens[r.DeviceIdentifier ?? ""] = r.PushNotificationToken;
            return new SavePushNotificationTokenResponse();
        }

        /// <summary>The logged-in resident becomes guardian of a child under the legal age.</summary>
        [Api]
        public AddWardRelationResponse AddWardRelation(Call c, AddWardRelationRequest r)
        {
            var pnr = r.PersonalNumber?.Replace("-", "").Trim();
            if (!ValidPnr(pnr))
                throw Error("Personnumret är inte giltigt.");
            var relations = Resident(c.Login).Profile.ResidentProfileRelationList;
            if (pnr == c.Login)
                throw Error("Du kan inte lägga till dig själv.");
            if (relations.Any(m => m.PersonalNumber == pnr))
                throw Error("Barnet finns redan bland dina barn.");
            if (DateTime.ParseExact(pnr[..8], "yyyyMMdd", null).AddYears(Data.Settings.LegalAge) <= DateTime.Today)
                throw Error($"Barnet måste vara under {Data.Settings.LegalAge} år.");
            var ward = Resident(pnr).Profile;
            relations.Add(new ResidentProfileRelation { PersonalNumber = pnr, FirstName = ward.FirstName, LastName = ward.LastName, AgentType = (int)AgentType.Guardian });
            return new AddWardRelationResponse { ResidentProfileRelationList = relations };
        }
    }
}
