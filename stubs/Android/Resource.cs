// Stand-in for Xamarin.Android's Android.Resource: the platform's own resource ids that src/ uses (real values).
namespace Android
{
	public partial class Resource
	{
		public partial class Layout
		{
			/// <summary>android.R.layout.simple_list_item_1: a TextView with id text1.</summary>
			public const int SimpleListItem1 = 17367043;
		}

		public partial class Id
		{
			public const int Text1 = 16908308;
			public const int Home = 16908332;
			public const int Content = 16908290;
		}

		public partial class Style
		{
			public const int TextAppearanceSmall = 16973894;
		}
	}
}
