/*
 * Enums for web gauge input: mouse button, mouse event kind, and web image item kinds.
 */
using System.Net.Sockets;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using TormeLia.Scripting;

namespace TormeLia.VirtualGauges {
	public enum MOUSE_BUTTON {
		LEFT,
		RIGHT
	}

	public enum MOUSE_EVT_TYPE {
		CLICK,
		RELEASE,
		WHEEL
	}

	public enum WebImageItemType {
		IMAGE,
		MOUSEAREA,
		INPUT
	}
}
