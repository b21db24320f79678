using System;

namespace MyLib.PropertyGrid.Attributes
{
	/// <summary>
	/// Used for specifying string equivalent for enum value for UncheckedFlags field.
	/// </summary>
	public class UFStringEquivalentAttribute : Attribute
	{
		/// <summary>
		/// The string used for this enum value in C code.
		/// </summary>
		private string equivalent;
		
		/// <summary>
		/// Gets string equivalent in C code
		/// </summary>
		public string Equivalent { get { return equivalent; } }
		
		public UFStringEquivalentAttribute(string equivalent)
		{
			this.equivalent = equivalent;
		}
	}
}
