/*
 * Lists theme screen modes: VGA or QVGA, optionally portrait or landscape.
 */
using System.Security;

namespace NorvaVia.ThemeBuilder
{
    public enum DisplayMode
    {
        VGA = 0,
        QVGA = 1,
        VGA_Portrait = 2,
        VGA_Landscape = 3,
        QVGA_Portrait = 4,
        QVGA_Landscape = 5
    }
}
