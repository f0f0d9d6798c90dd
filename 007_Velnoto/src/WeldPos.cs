/*
 * Three positions of a weld: top flange, bottom flange and web.
 */
namespace Velnoto
{
    public enum WeldPos { TopFlange, BottomFlange, Web }
}
