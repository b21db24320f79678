/*
 * Pairs a value with display text: ToString returns the description, while Equals and GetHashCode
 * use only the value, so an instance also equals a plain T that holds the same value.
 */
using System;

namespace MyLib
{
	public class DescriptedValue<T>
	{
		public T Value { get; set; }
		public string Description { get; set; }

		public DescriptedValue() {}
		public DescriptedValue(T value, string description)
		{
			Value = value;
			Description = description;
		}
		
		public override string ToString()
		{
			return Description;
		}
		
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj)) return true;
			if (obj is DescriptedValue<T>) return Value.Equals(((DescriptedValue<T>)obj).Value);
			if (obj is T) return Value.Equals((T)obj);
			return false;
		}
		
		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}
		
		public static implicit operator T(DescriptedValue<T> descriptedValue)
		{
			return descriptedValue.Value;
		}
	}
}
