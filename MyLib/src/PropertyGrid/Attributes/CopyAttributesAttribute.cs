/*
 * Attribute holding a type and a property name, both fixed by the constructor and exposed
 * read-only.
 */
using System;

namespace MyLib.PropertyGrid.Attributes
{
	public class CopyAttributesAttribute : Attribute
	{
		private Type classType;
		
		public Type ClassType
		{
			get { return classType; }
		}
		
		private string propertyName;
		
		public string PropertyName
		{
			get { return propertyName; }
		}
		
		public CopyAttributesAttribute(Type classType, string propertyName)
		{
			this.classType = classType;
			this.propertyName = propertyName;
		}
	}
}
