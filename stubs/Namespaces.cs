// Stand-ins for namespaces of plug-ins the game imports but never uses (not available here).
// An empty namespace does not exist for the compiler, so each holds one unused placeholder class.

namespace OneSignalSDK
{
    // Placeholder so that `using OneSignalSDK;` compiles.
    internal static class OneSignalSDKPlaceholder
    {
    }
}

namespace UnityLib
{
    // Placeholder so that `using UnityLib;` compiles.
    internal static class UnityLibPlaceholder
    {
    }
}

namespace ArabicSupport
{
    // Placeholder so that `using ArabicSupport;` compiles.
    internal static class ArabicSupportPlaceholder
    {
    }
}

namespace Fennera
{
    // Placeholder so that `using Fennera;` compiles.
    internal static class FenneraPlaceholder
    {
    }
}

namespace EasyCurvedLine
{
    // Placeholder so that `using EasyCurvedLine;` compiles.
    internal static class EasyCurvedLinePlaceholder
    {
    }
}
