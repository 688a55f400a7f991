// Stand-in for the J2534 pass-thru library: the values that DIMTool names.
namespace SAE.J2534
{
    public enum Protocol
    {
        CAN = 0x05,
        ISO15765 = 0x06,
        CAN_PS = 0x8004,
        ISO15765_PS = 0x8005,
    }

    public enum Baud
    {
        CAN_125000 = 125000,
        CAN = 500000,
    }

    public enum ConnectFlag
    {
        NONE = 0,
        CAN_ID_BOTH = 0x800,
    }

    public enum TxFlag
    {
        NONE = 0,
        ISO15765_FRAME_PAD = 0x40,
    }

    public enum Filter
    {
        FLOW_CONTROL_FILTER = 3,
    }

    public enum Parameter
    {
        LOOP_BACK = 0x03,
        J1962_PINS = 0x8001,
    }

    public enum ErrorCode
    {
        NONE = 0x00,
        ERR_INVALID_PROTOCOL_ID = 0x03,
        ERR_INVALID_MSG_ID = 0x0D,
        ERR_DEVICE_IN_USE = 0x0E,
        ERR_BUFFER_EMPTY = 0x10,
    }
}
