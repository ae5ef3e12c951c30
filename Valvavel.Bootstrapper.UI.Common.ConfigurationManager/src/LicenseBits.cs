/*
 * Immutable set of nullable license flags read by FairuseBitBlockItem.IsCheckOkay, where null
 * means unknown and never blocks. The constructor copies 16 flags directly and derives NotDemo,
 * NotPlus, NotEchterBerater and NotTaxman by negation, keeping null as null.
 */
namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class LicenseBits
    {
        public bool? Demo { get; private set; }
        public bool? NotDemo { get; private set; }
        public bool? Plus { get; private set; }
        public bool? NotPlus { get; private set; }
        public bool? Mobile { get; private set; }
        public bool? HauptRechner { get; private set; }
        public bool? Handwerk { get; private set; }
        public bool? Handel { get; private set; }
        public bool? EchterBerater { get; private set; }
        public bool? NotEchterBerater { get; private set; }
        public bool? NotTaxman { get; private set; }
        public bool? QuickBooks { get; private set; }
        public bool? Netz { get; private set; }
        public bool? Regular { get; private set; }
        public bool? Deluxe { get; private set; }
        public bool? HomeBiz { get; private set; }
        public bool? HausHaltsBuch {get; private set; }
        public bool? Lite { get; private set; }
        public bool? Start { get; private set; }
        public bool? Standard { get; private set; }

        /// <summary>
        /// The parameter order differs from the property order, so naming the arguments avoids
        /// swapped flags.
        /// </summary>
        public LicenseBits(bool? demo, bool? plus, bool? mobile, bool? handwerk, bool? hauptrechner, bool? handel,
            bool? echterBerater, bool? taxman, bool? quickBooks, bool? netz, bool? regular, bool? deluxe,
            bool? homeBiz, bool? haushaltsbuch, bool? lite, bool? start, bool? standard)
        {
            Demo = demo;
            Plus = plus;
            Mobile = mobile;
            Handwerk = handwerk;
            HauptRechner = hauptrechner;
            Handel = handel;
            // Example: demo false gives NotDemo true, and demo null gives NotDemo null.
            NotDemo = Demo == null ? (bool?) null : !Demo.GetValueOrDefault();
            NotPlus = Plus == null ? (bool?) null : !Plus.GetValueOrDefault();
            EchterBerater = echterBerater;
            NotEchterBerater = EchterBerater == null ? (bool?) null : !EchterBerater.GetValueOrDefault();
            // taxman is used only for this negation; no property stores it un-negated.
            NotTaxman = taxman == null ? (bool?) null : !taxman.GetValueOrDefault();
            QuickBooks = quickBooks;
            Netz = netz;
            Regular = regular;
            Deluxe = deluxe;
            HomeBiz = homeBiz;
            HausHaltsBuch = haushaltsbuch;
            Lite = lite;
            Start = start;
            Standard = standard;
        }
    }
}
