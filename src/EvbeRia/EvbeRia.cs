namespace MELTAZA.Vienna.MelriRex.Common
{
	/// <summary>
	/// This enum type contains the available baude rates supported by the legs.
	/// </summary>
	public enum BaudeRates {Baud_9600 = 9600, Baud_19200 = 19200, Baud_38400 = 38400, Baud_57600 = 57600, Baud_115200 = 115200};

	/// <summary>
	/// This enum type determines how automatically a connection to the leg shall be received.
	/// </summary>
	public enum ConnectionMethod {Manual=0, Automatic=1, Fixed=2};
	
	/// <summary>
	/// This enum type determines the available connection types.
	/// </summary>
	public enum ConnectionType {UsbLwl = 0, Bluetooth = 1};
}
