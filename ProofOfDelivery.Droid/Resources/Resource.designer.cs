// The resource IDs that aapt generates from Resources/; only the ones the code names.
namespace com.valtatia.ProofOfDelivery.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 0x7f0a0000;
            public const int Toolbar = 0x7f0a0001;
        }
    }
}
