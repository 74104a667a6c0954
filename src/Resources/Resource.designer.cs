namespace EnCore {
	public partial class Resource : _Microsoft.Android.Resource.Designer.Resource {
		public Resource () {
		}
	}
}
