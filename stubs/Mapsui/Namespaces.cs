// Stand-in for the Mapsui package (2.x API, not served here): namespaces the app imports without
// using anything from them. Each holds one type of the real package so that the namespace exists.
namespace Mapsui.Utilities
{
	public static class ZoomHelper
	{
	}
}

namespace Mapsui.Rendering
{
	public interface IRenderer
	{
	}
}

namespace Mapsui.Widgets
{
	public interface IWidget
	{
	}
}

namespace Mapsui.Fetcher
{
	public interface IFetchDispatcher
	{
	}
}

namespace Mapsui.Logging
{
	public enum LogLevel
	{
	}
}

namespace Mapsui.UI.Objects
{
	public interface ICallout
	{
	}
}
