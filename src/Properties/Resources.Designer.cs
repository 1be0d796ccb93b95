namespace WindowsApplication1.Properties
{
	/// <summary>
	/// The strongly typed resources of Properties/Resources.resx, with only what Form1 reads.
	/// </summary>
	internal class Resources
	{
		static System.Resources.ResourceManager resourceMan =
			new System.Resources.ResourceManager("WindowsApplication1.Properties.Resources", typeof(Resources).Assembly);

		internal static System.Drawing.Bitmap FOLDER_1
		{
			get { return (System.Drawing.Bitmap)resourceMan.GetObject("FOLDER_1"); }
		}
	}
}
