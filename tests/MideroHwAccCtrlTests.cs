/*
 * Tests the library against the in-memory driver stub. xUnit builds a new instance per test, so
 * the constructor loads the driver and detects the chip before each one. The stub's ports,
 * registers and SioIndexPort are static and never reset, so writes carry over between tests.
 * Parallel runs are off for that reason, and tests that check single bits preset registers to 0xFF
 * first.
 */
using System.IO;
using System.Linq;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Xunit;
using static NMideroHwAccCtrl.MideroHwAccCtrl;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NMideroHwAccCtrl.Tests
{
    //====================================================
    public class MideroHwAccCtrlTests
    {
        //-------------------------------------------------------------------------
        public MideroHwAccCtrlTests()
        {
            Assert.True(MideroHwCtrl_Load());
            Assert.True(CheckSIO());
        }

        //--- Super I/O registers at 0x2E, read and written through the library -----
        private static byte Reg(byte Ldn, byte Index)
        {
            return LpcInPortB(0x2E, 0x2F, Ldn, Index, null, null);
        }

        private static void SetReg(byte Ldn, byte Index, byte Data)
        {
            LpcOutPortB(0x2E, 0x2F, Ldn, Index, Data, null, null);
        }

        //-------------------------------------------------------------------------
        #region Driver and port I/O

        [Fact]
        public void Load_UnLoad_PortsReadFFUntilLoadedAgain()
        {
            // After unload the stub reads 0xFF and drops the write of 0x11, so reloading finds
            // 0x5A still in the static port array.
            OutPortB(0x300, 0x5A);
            MideroHwCtrl_UnLoad();
            Assert.Equal(0xFF, InPortB(0x300));
            OutPortB(0x300, 0x11);

            Assert.True(MideroHwCtrl_Load());
            Assert.Equal(0x5A, InPortB(0x300));
        }

        [Fact]
        public void PortB_And_PortBuffer()
        {
            OutPortB(0x310, 0x11);
            Assert.Equal(0x11, InPortB(0x310));

            // StartIndex 1 and Length 1 send only 0xA1; both reads hit the same port, filling
            // read[2] and read[3] and leaving read[0..1] at 0.
            OutPortBuffer(0x311, new byte[] { 0xA0, 0xA1, 0xA2 }, 1, 1);
            byte[] read = new byte[4];
            InPortBuffer(0x311, ref read, 2, 2);
            Assert.Equal(new byte[] { 0, 0, 0xA1, 0xA1 }, read);
        }

        [Fact]
        public void IdxPortB_RunsOpenAndCloseCommands()
        {
            // Command bytes go out one by one, so 0x322 keeps the last, 0x02; 0x320 keeps the
            // index and the plain port 0x321 keeps the data 0x34.
            var open = new[] { new NUVDRV_IOACCESS_CONFIG { Port = 0x322, Cmds = new byte[] { 0x01, 0x02 } } };
            var close = new[] { new NUVDRV_IOACCESS_CONFIG { Port = 0x323, Cmds = new byte[] { 0x03 } } };
            IdxOutPortB(0x320, 0x321, 0x12, 0x34, open, close);

            Assert.Equal(0x12, InPortB(0x320));
            Assert.Equal(0x02, InPortB(0x322));
            Assert.Equal(0x03, InPortB(0x323));
            Assert.Equal(0x34, IdxInPortB(0x320, 0x321, 0x12, null, null));
        }

        [Fact]
        public void IdxPortB_CommandsInOrder_NullCmdsSkipped()
        {
            // In order, 0xAA 0x87 0x87 leaves the chip in configuration mode; reversed it would not.
            var open = new[] {
                new NUVDRV_IOACCESS_CONFIG { Port = 0x2E, Cmds = new byte[] { 0xAA } },
                new NUVDRV_IOACCESS_CONFIG { Port = 0x2F, Cmds = null },
                new NUVDRV_IOACCESS_CONFIG { Port = 0x2E, Cmds = new byte[] { 0x87, 0x87 } } };
            var close = new[] { new NUVDRV_IOACCESS_CONFIG { Port = 0x2E, Cmds = new byte[] { 0xAA } } };

            // Traced through the stub: 0xAA leaves configuration mode or clears the key count, two
            // 0x87 enter the mode, index 0x22 stores 0x5A in a global register, and the closing
            // 0xAA leaves the mode again; index 0x20 returns the stub's fixed chip ID.
            IdxOutPortB(0x2E, 0x2F, 0x22, 0x5A, open, close);
            Assert.Equal(0x5A, IdxInPortB(0x2E, 0x2F, 0x22, open, close));
            Assert.Equal(0xD2, IdxInPortB(0x2E, 0x2F, 0x20, open, close));
            // Closed: the data port is a plain port again.
            Assert.Equal(0xFF, InPortB(0x2F));
        }
        #endregion
        #region Paged access

        [Fact]
        public void PagePortB_WithLock()
        {
            // The two calls share only the third port, so that port holds the data; with the lock
            // the page port reads 0xFF again after each call.
            Assert.True(PageOutPortB(0x330, 0x331, 0x332, 0x02, 0x2E, 0x77, true));
            Assert.Equal(0xFF, InPortB(0x330));

            byte data;
            Assert.True(PageInPortB(0x333, 0x334, 0x332, 0x02, 0x2E, out data, true));
            Assert.Equal(0x77, data);
            Assert.Equal(0xFF, InPortB(0x333));
        }

        [Fact]
        public void PagePortB_BusyPage_ReturnsFalse()
        {
            // 0x01 marks the page port busy, while ports still at the stub's initial 0xFF count as
            // free; the failed read sets data to 0xFF and the failed write leaves 0x342 alone.
            OutPortB(0x340, 0x01);

            byte data;
            Assert.False(PageInPortB(0x340, 0x341, 0x342, 0x02, 0x10, out data, true));
            Assert.Equal(0xFF, data);
            Assert.False(PageOutPortB(0x340, 0x341, 0x342, 0x02, 0x10, 0x55, true));
            Assert.Equal(0xFF, InPortB(0x342));

            // A busy index after the page was claimed hands the page back.
            OutPortB(0x344, 0x01);
            Assert.False(PageInPortB(0x343, 0x344, 0x345, 0x02, 0x10, out data, true));
            Assert.Equal(0xFF, InPortB(0x343));
            Assert.False(PageOutPortB(0x343, 0x344, 0x345, 0x02, 0x10, 0x55, true));
            Assert.Equal(0xFF, InPortB(0x343));
        }

        [Fact]
        public void PagePortB_WithoutLock_PageIndexData()
        {
            // Without the lock the page and index bytes stay in their ports.
            Assert.True(PageOutPortB(0x350, 0x351, 0x352, 0x02, 0x10, 0x66, false));
            Assert.Equal(0x02, InPortB(0x350));
            Assert.Equal(0x10, InPortB(0x351));

            byte data;
            Assert.True(PageInPortB(0x350, 0x351, 0x352, 0x02, 0x10, out data, false));
            Assert.Equal(0x66, data);
        }
        #endregion
        #region Banked and LPC access

        [Fact]
        public void HmIdxPortB_SelectsBank()
        {
            // The stub picks the block of DeviceRegs by register 0x07, so bank 0x0B with index
            // 0xF0 lands at 0x0BF0, while bank 0x0C reads the still-zero 0x0CF0.
            HmIdxOutPortB(0x2E, 0x2F, 0x07, 0x0B, 0xF0, 0x5A);
            Assert.Equal(0x5A, HmIdxInPortB(0x2E, 0x2F, 0x07, 0x0B, 0xF0));
            Assert.Equal(0x00, HmIdxInPortB(0x2E, 0x2F, 0x07, 0x0C, 0xF0));
        }

        [Fact]
        public void LpcPortB_SelectsLogicalDevice()
        {
            LpcOutPortB(0x2E, 0x2F, 0x0A, 0xF1, 0x33, null, null);
            Assert.Equal(0x33, LpcInPortB(0x2E, 0x2F, 0x0A, 0xF1, null, null));
            // Device 0x0D reads DeviceRegs[0x0DF1], which nothing has written, so 0.
            Assert.Equal(0x00, LpcInPortB(0x2E, 0x2F, 0x0D, 0xF1, null, null));
        }
        #endregion
        #region Detection

        [Fact]
        public void CheckSIO_FindsChipAt2EAfter4E()
        {
            Assert.True(CheckSIO());
            Assert.Equal(WBCHIP.NCT6116, CHIP);
            Assert.True(MideroHwAccCtrl.IsDeviceReady);
        }

        [Fact]
        public void CheckSIO_ChipAt4E_Or_NoChip()
        {
            try
            {
                // SioIndexPort is static, so the finally block must restore 0x2E, which later
                // tests hard-code; at 0x60 the ports are plain memory and no ID matches.
                DriverManager.SioIndexPort = 0x4E;
                Assert.True(CheckSIO());
                Assert.True(MideroHwAccCtrl.IsDeviceReady);

                DriverManager.SioIndexPort = 0x60;
                Assert.False(CheckSIO());
                Assert.False(MideroHwAccCtrl.IsDeviceReady);
            }
            finally
            {
                DriverManager.SioIndexPort = 0x2E;
            }
        }
        #endregion
        #region GPIO

        [Fact]
        public void EnableGPIO_SetsEnableBit()
        {
            // Port 5 is bit 5 (0x20) of 0x30 in device 0x07; the mask ignores enable bits left by
            // other tests.
            Assert.True(_EnableGPIO(5, 3));
            Assert.Equal(0x20, Reg(0x07, 0x30) & 0x20);
        }

        [Fact]
        public void EnableGPIO_Port0_And_Port8()
        {
            // Indices below 0x30 are global in the stub, so device 0 here does not change where
            // 0x1C, 0x1D and 0x2B land.
            SetReg(0, 0x1C, 0xFF);
            SetReg(0, 0x1D, 0xFF);
            SetReg(0, 0x2B, 0xFF);
            SetReg(0x08, 0xE0, 0xFF);
            SetReg(0x08, 0xE9, 0xFF);

            // Port 0 pin 2 clears bit 4 of 0x1D, bits 2 and 3 of 0x1C and bit 2 of 0xE0 in device
            // 0x08.
            _EnableGPIO(0, 2);
            Assert.Equal(0x01, Reg(0x07, 0x30) & 0x01);
            Assert.Equal(0xEF, Reg(0, 0x1D));
            Assert.Equal(0xF3, Reg(0, 0x1C));
            Assert.Equal(0xFB, Reg(0x08, 0xE0));

            // Port 8 takes its enable bit from device 0x09 and clears bit 3 of 0x2B and bit 2 of
            // 0xE9.
            _EnableGPIO(8, 2);
            Assert.Equal(0x01, Reg(0x09, 0x30) & 0x01);
            Assert.Equal(0xF7, Reg(0, 0x2B));
            Assert.Equal(0xFB, Reg(0x08, 0xE9));
        }

        [Fact]
        public void GpioMode_SetAndGet()
        {
            _SetGpioMode(4, 1, 0);
            Assert.Equal(0, _GetGpioMode(4, 1));
            _SetGpioMode(4, 1, 1);
            Assert.Equal(1, _GetGpioMode(4, 1));
        }

        [Fact]
        public void GpioMode_DirectionAndPolarityBits()
        {
            SetReg(0x07, 0xEC, 0xFF);
            SetReg(0x0F, 0xE3, 0xFF);
            // Mode 0 clears bit 6 (0xFF to 0xBF) in both registers; mode 1 sets it again only in
            // 0xEC, so 0xE3 stays 0xBF.
            _SetGpioMode(3, 6, 0);
            Assert.Equal(0xBF, Reg(0x07, 0xEC));
            Assert.Equal(0xBF, Reg(0x0F, 0xE3));

            _SetGpioMode(3, 6, 1);
            Assert.Equal(0xFF, Reg(0x07, 0xEC));
            Assert.Equal(0xBF, Reg(0x0F, 0xE3));

            SetReg(0x09, 0xF0, 0xFF);
            // Port 8 pin 1 is bit 1 of 0xF0 in device 0x09, so 0xFF becomes 0xFD.
            _SetGpioMode(8, 1, 0);
            Assert.Equal(0xFD, Reg(0x09, 0xF0));
            Assert.Equal(0, _GetGpioMode(8, 1));
        }

        [Fact]
        public void GpioData_SetAndGet()
        {
            _SetGpioData(2, 5, 1);
            Assert.Equal(1, _GetGpioData(2, 5));
            _SetGpioData(2, 5, 0);
            Assert.Equal(0, _GetGpioData(2, 5));
        }

        [Fact]
        public void GpioData_OtherPinsKeepLevels()
        {
            // 0xA5 is 1010 0101: clearing pin 0 gives 0xA4, then setting pin 1 gives 0xA6, with
            // the other bits unchanged.
            SetReg(0x07, 0xF9, 0xA5);
            _SetGpioData(6, 0, 0);
            Assert.Equal(0xA4, Reg(0x07, 0xF9));
            _SetGpioData(6, 1, 1);
            Assert.Equal(0xA6, Reg(0x07, 0xF9));
        }
        #endregion
        #region Hardware monitor

        [Fact]
        public void HM_ReadWriteByte_BothChannels_AtMonitorBase()
        {
            // Monitor base 0x0A20 in logical device 0x0B: channel 0 at +0..2, channel 1 at +4..6.
            SetReg(0x0B, 0x60, 0x0A);
            SetReg(0x0B, 0x61, 0x20);
            Assert.True(CheckSIO());

            byte data = 0;
            // Each channel ends with its page port at 0xFF, its index port holding the index and
            // its data port holding the byte; 0xA23 is never touched.
            Assert.True(HM_WriteByte(CH0, 0x01, 0x10, 0x5A));
            Assert.True(HM_WriteByte(CH1, 0x02, 0x11, 0x6B));
            Assert.Equal(new byte[] { 0xFF, 0x10, 0x5A, 0xFF, 0xFF, 0x11, 0x6B },
                Enumerable.Range(0xA20, 7).Select(p => InPortB((ushort)p)));
            Assert.True(HM_ReadByte(CH0, 0x01, 0x10, ref data));
            Assert.Equal(0x5A, data);
            Assert.True(HM_ReadByte(CH1, 0x02, 0x11, ref data));
            Assert.Equal(0x6B, data);
            Assert.Equal(0xFF, InPortB(0xA20));
            Assert.Equal(0xFF, InPortB(0xA24));
        }

        [Fact]
        public void HM_ReadByte_PageNotSelected_LeavesData()
        {
            // Unloaded, every read is 0xFF and every write is dropped, so the call fails and,
            // unlike PageInPortB, leaves data at 0x33.
            MideroHwCtrl_UnLoad();
            byte data = 0x33;
            Assert.False(HM_ReadByte(CH0, 0x01, 0x10, ref data));
            Assert.Equal(0x33, data);
        }
        #endregion
        #region INI and logging

        [Fact]
        public void Ini_WriteAndRead()
        {
            IniPath = Path.GetTempFileName();
            IniWriteValue("Board", "Name", "Midero");
            IniWriteValue("Gpio", "Pin", "53");

            Assert.Equal("Midero", IniReadValue("Board", "Name"));
            Assert.Equal("53", IniReadValue("Gpio", "Pin"));
            Assert.Equal("", IniReadValue("Gpio", "Missing"));

            // Once the file is gone the stub returns the default, expected here to be empty.
            File.Delete(IniPath);
            Assert.Equal("", IniReadValue("Board", "Name"));
        }

        [Fact]
        public void Log_ToMideroHwAccCtrlLogger()
        {
            var memory = new MemoryAppender();
            // The appender joins the root logger, so it catches the three calls below and
            // CheckSIO's ID message, which carries the stub's constants.
            BasicConfigurator.Configure(memory);

            LogInfo("info");
            LogError("error");
            LogDebug("debug");
            CheckSIO();

            LoggingEvent[] events = memory.PopAllEvents();
            Assert.All(events, e => Assert.Equal("MideroHwAccCtrl", e.LoggerName));
            Assert.Equal(new[] { Level.Info, Level.Error, Level.Debug }, events.Take(3).Select(e => e.Level));
            Assert.Contains(events, e => e.RenderedMessage == "ChipID_Hi=0xD2, ChipID_Lo=0x10.");
        }
        #endregion
    }
}
