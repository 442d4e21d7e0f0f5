using Android.Runtime;

namespace elraLor
{
    public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
    {
    }
}
