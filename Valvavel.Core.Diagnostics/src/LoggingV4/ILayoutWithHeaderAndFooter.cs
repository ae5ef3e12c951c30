/*
 * Declares a contract holding three ILayout values named Layout, Header and Footer.
 */
namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
    public interface ILayoutWithHeaderAndFooter
    {
        ILayout Layout { get; set; }
        ILayout Header { get; set; }
        ILayout Footer { get; set; }
    }
}
