/*
 * Marks a class as linkable and gives the short name used for it in object-link paths.
 */
using System;

namespace Tortevio.Savable
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class SavableAttribute : Attribute
	{
		public string ObjectShortName;

		public SavableAttribute(string objectshortname)
		{
			ObjectShortName = objectshortname;
		}
	}
}
