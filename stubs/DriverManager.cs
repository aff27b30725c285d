// Stand-in for the platform port-I/O driver and the board behind it, which cannot be had here.
// It keeps a 64K byte I/O space in memory and decodes one NCT6116 super I/O at SioIndexPort.
using System.Linq;

namespace NMideroHwAccCtrl
{
    //====================================================
    public class DriverManager
    {
        //-------------------------------------------------------------------------
        #region Variables

        //--- Driver --------------------------------------------------------------
        private static bool Installed;
        private static bool Opened;
        public static bool IsDeviceReady;

        //--- I/O space -----------------------------------------------------------
        private static byte[] Ports = Enumerable.Repeat((byte)0xFF, 0x10000).ToArray();

        //--- Super I/O -----------------------------------------------------------
        public static ushort SioIndexPort = 0x2E;       // data port is SioIndexPort + 1
        private const byte SIO_CHIP_ID = 0xD2;
        private const byte SIO_CHIP_VERSION = 0x10;
        private static bool ConfigMode;
        private static int KeyCount;
        private static byte[] GlobalRegs = new byte[0x30];
        private static byte[] DeviceRegs = new byte[0x100 * 0x100];

        #endregion
        //-------------------------------------------------------------------------
        #region Driver

        //-------------------------------------------------------------------------
        protected static bool InitDriver()
        {
            Opened = Installed;
            return Opened;
        }

        //-------------------------------------------------------------------------
        protected static bool LoadDriver()
        {
            Installed = true;
            return true;
        }

        //-------------------------------------------------------------------------
        protected static void ReleaseDriver()
        {
            Opened = false;
        }

        //-------------------------------------------------------------------------
        protected static void UnLoadDriver()
        {
            Installed = false;
        }
        #endregion
        #region Port I/O

        //-------------------------------------------------------------------------
        protected static void inportb(ushort Port, out byte Data)
        {
            if (!Opened)
                Data = 0xFF;
            else if (ConfigMode && Port == SioIndexPort + 1)
                Data = ReadRegister(Ports[SioIndexPort]);
            else
                Data = Ports[Port];
        }

        //-------------------------------------------------------------------------
        protected static void outportb(ushort Port, byte Data)
        {
            if (!Opened)
                return;

            if (Port == SioIndexPort)
            {
                if (ConfigMode)
                {
                    // 0xAA leaves configuration mode, any other byte selects a register.
                    ConfigMode = Data != 0xAA;
                }
                else
                {
                    // Two 0x87 in a row enter configuration mode.
                    KeyCount = Data == 0x87 ? KeyCount + 1 : 0;
                    ConfigMode = KeyCount == 2;
                    if (ConfigMode)
                        KeyCount = 0;
                }
            }
            else if (ConfigMode && Port == SioIndexPort + 1)
            {
                WriteRegister(Ports[SioIndexPort], Data);
                return;
            }

            // Any port other than the decoded data port reads back the last byte written, unlike
            // real hardware, where what a port returns depends on the device behind it.
            Ports[Port] = Data;
        }

        //-------------------------------------------------------------------------
        protected static void inportbuffer(ushort Port, ref byte[] Buffer, uint StartIndex, uint Length)
        {
            for (uint i = 0; i < Length; i++)
                inportb(Port, out Buffer[StartIndex + i]);
        }

        //-------------------------------------------------------------------------
        protected static void outportbuffer(ushort Port, byte[] Buffer, uint StartIndex, uint Length)
        {
            for (uint i = 0; i < Length; i++)
                outportb(Port, Buffer[StartIndex + i]);
        }
        #endregion
        #region Super I/O registers

        //-------------------------------------------------------------------------
        private static byte ReadRegister(byte Index)
        {
            if (Index == 0x20)
                return SIO_CHIP_ID;
            if (Index == 0x21)
                return SIO_CHIP_VERSION;
            if (Index < 0x30)
                return GlobalRegs[Index];
            return DeviceRegs[GlobalRegs[0x07] * 0x100 + Index];
        }

        //-------------------------------------------------------------------------
        private static void WriteRegister(byte Index, byte Data)
        {
            if (Index == 0x20 || Index == 0x21)
                return;
            if (Index < 0x30)
                GlobalRegs[Index] = Data;
            else
                DeviceRegs[GlobalRegs[0x07] * 0x100 + Index] = Data;
        }
        #endregion
    }
}
