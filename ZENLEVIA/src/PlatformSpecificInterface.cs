namespace ZENLEVIA
{
	/// <summary>
	/// Device services the platform head provides through DependencyService.
	/// </summary>
	public interface PlatformSpecificInterface
	{
		string GetDeviceId();
		bool CheckIfSimulator();
	}
}
