namespace LANNERIO.MCV
{
	/// <summary>
	/// The variant and version of one motor or fan config stored in the drive.
	/// </summary>
	public struct VariantConfigInfo_t
	{
		public ushort Variant;
		public ushort Version;
	}
}
