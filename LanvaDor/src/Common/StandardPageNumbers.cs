/*
 * Fixed numbers identifying the info, config, control and status pages.
 */
namespace LanvaDor.Common {
	public static class StandardPageNumbers {
		public const ushort Info = 1;
		public const ushort Config = 2;
		public const ushort Control = 3;
		public const ushort Status = 4;
	}
}
