// The resource ids of Resources/ (what aapt generates as Resource.designer.cs on a device build),
// for the resources the head's code names.
namespace MobileAppExercise.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 0x7f0b0001;
            public const int Toolbar = 0x7f0b0002;
        }

        public partial class Mipmap
        {
            public const int xtreme_logo = 0x7f0d0001;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f110001;
            public const int SplashTheme = 0x7f110003;
        }

        public partial class Id
        {
            public const int sliding_tabs = 0x7f080001;
            public const int toolbar = 0x7f080002;
        }
    }
}
