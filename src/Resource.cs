using AudioNote.Platform;

namespace AudioNote
{
	/// <summary>Helper class to access immutable resource symbols</summary>
	/// <remarks>Supported by Microsoft.Android.Resource.Designer.</remarks>
	public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
	{
	}
}
