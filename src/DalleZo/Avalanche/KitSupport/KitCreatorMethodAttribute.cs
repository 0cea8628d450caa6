/*
 * Tags a method with a kit identifier, kept in ID.
 */
using System;

namespace DalleZo.Avalanche.KitSupport {
	[AttributeUsage(AttributeTargets.Method)]
	public class KitCreatorMethodAttribute : Attribute {
		public readonly string ID;

		public KitCreatorMethodAttribute(string kitId) {
			ID=kitId;
		}
	}
}
