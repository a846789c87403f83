#pragma warning disable 1591, IDE0004, IDE0011, IDE0055, IDE1006

namespace TalviRen.Droid
{
	public partial class Resource
	{
		public partial class Color
		{
			static Color()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Color() { }
		}
	}
}
