namespace IxreNix.Common.Regitries.Interfaces {
	/// <summary>
	/// Marks a collection of registry settings.
	/// </summary>
	public interface IRegistryCollection {
	}
}
