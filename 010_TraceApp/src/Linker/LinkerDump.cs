using System;
using TraceApp.Abstract;
using TraceApp.Effects;
using TraceApp.Extensions;

namespace TraceApp.Linker
{
    /// <summary>
    /// Names types that are only reached by reflection (XAML markup, attached effects, the
    /// container), so that a trimming linker keeps them in the app.
    /// </summary>
    public static class LinkerDump
    {
        private static readonly Type[] Kept =
        {
            typeof(TranslateExtension), typeof(ImageResourceExtension), typeof(RoundCornersEffect),
            typeof(FlowModel), typeof(TinyMessenger.TinyMessengerHub)
        };

        public static void Link()
        {
            GC.KeepAlive(Kept);
        }
    }
}
