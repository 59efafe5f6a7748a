// Stand-in for the host framework: phone numbers and their areas, parsed by libphonenumber.
using PhoneNumbers;

namespace UC.Common.Localization
{
    public class Area
    {
        public Area(string regionCode)
        {
            RegionCode = regionCode;
        }

        public string RegionCode { get; }
    }

    public class TelNumber
    {
        public TelNumber(string e164, Area area)
        {
            E164 = e164;
            Area = area;
        }

        public string E164 { get; }

        public Area Area { get; }
    }

    public class AreaProvider
    {
        public static AreaProvider Default { get; } = new AreaProvider();

        /// <summary>
        /// A number with a leading + keeps its own country, any other takes the area's; the area of
        /// the result comes from the country code. A number that doesn't parse keeps its text.
        /// </summary>
        public TelNumber CreateNumber(string number, Area area)
        {
            PhoneNumberUtil util = PhoneNumberUtil.GetInstance();
            try
            {
                PhoneNumber parsed = util.Parse(number, area?.RegionCode);
                return new TelNumber(util.Format(parsed, PhoneNumberFormat.E164), new Area(util.GetRegionCodeForCountryCode(parsed.CountryCode)));
            }
            catch (NumberParseException)
            {
                return new TelNumber(number, area);
            }
        }
    }
}
