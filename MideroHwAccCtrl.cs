/*
 * Drives a Super I/O chip through the port-access calls inportb, outportb, inportbuffer and
 * outportbuffer, which this class reaches through DriverManager. MideroHwCtrl_Load opens the
 * driver and must come first. CheckSIO comes next: it finds the chip and fills the static
 * EFER/EFIR/EFDR ports, which every GPIO method uses, and the six hardware-monitor port fields,
 * which HM_ReadByte and HM_WriteByte use; until then all of them are zero. The class also offers
 * raw, indexed, banked, paged and logical-device register access, plus INI and log helpers. All
 * state is static, so the whole process shares one chip selection and one set of port addresses.
 * The wrappers in the Hw I/O Access and Hw Monitor Access regions, and _EnableGPIO, hold a named
 * mutex for their whole register sequence, so an index write cannot be separated from its data
 * access by another holder of that mutex.
 */
using System.Threading;
using System.Text;

using log4net;

namespace NMideroHwAccCtrl
{
    //====================================================
    public class MideroHwAccCtrl : DriverManager
    {
        //-------------------------------------------------------------------------
        #region Variables

        //--- Mutex ---------------------------------------------------------------
        private const string MIDERO_HW_LOCK = "MideroHwAccCtrl";
        /// <summary>
        /// A Mutex built with a name is system-wide on Windows, so every process that creates or
        /// opens the same name shares the same lock as this class.
        /// </summary>
        private const string MIDERO_HM_LOCK = "MideroHealthManager";
        private const string MIDERO_MEM_LOCK = "MideroMemAccCtrl";

        //>>>>>>>>>> EC REGISTER >>>>>>>>>>
        private const byte LPC_LOGICAL_DEVICE_OFFSET = 0x07;
        //<<<<<<<<<< EC REGISTER <<<<<<<<<<

        //--- Mutex ---------------------------------------------------------------
        public static Mutex HwAccessLock = new Mutex(false, MIDERO_HW_LOCK);    //Used for EFer, EFir and EFdr
        /// <summary>
        /// Created unowned. In this class it guards InPortB, OutPortB, the buffer wrappers, the
        /// indexed, paged, banked and logical-device accessors. Each of them releases it before
        /// returning, including the early-failure returns of PageInPortB and PageOutPortB.
        /// </summary>
        public static Mutex HmAccessLock = new Mutex(false, MIDERO_HM_LOCK);    //Used for EFer, EFir and EFdr
        public static Mutex MemAccessLock = new Mutex(false, MIDERO_MEM_LOCK);  //Used for EFer, EFir and EFdr

        //--- Const ---------------------------------------------------------------
        public const byte CH0 = 0;
        /// <summary>
        /// HM_ReadByte and HM_WriteByte compare the channel only with CH0, so CH1, or any other
        /// nonzero value, selects PAGE1_HM, INDEX1_HM and DATA1_HM.
        /// </summary>
        public const byte CH1 = 1;

        //--- List ----------------------------------------------------------------
        private static WBCHIP[] ChipList = new WBCHIP[]{WBCHIP.NCT6116};

        //--- External INDEX-IO ---------------------------------------------------
        private static ushort EFER = 0x00;
        /// <summary>
        /// EFER, EFIR and EFDR are zero until CheckSIO finds the chip. It then sets EFIR equal to
        /// EFER and EFDR to EFER + 1, for example 0x4E and 0x4F. Every GPIO method writes to these
        /// ports directly.
        /// </summary>
        private static ushort EFIR = 0x00;
        private static ushort EFDR = 0x00;     

        //--- Value ---------------------------------------------------------------
        public static byte[] bData_WBuf = new byte[135];
        public static byte[] bData_RBuf = new byte[135];
        /// <summary>
        /// Set by CheckSIO. Each GPIO method does its register work only when this equals
        /// WBCHIP.NCT6116. Otherwise it falls through to its default result: true for the enable
        /// and set methods, 0xFF for the get methods.
        /// </summary>
        public static WBCHIP CHIP;
        
        #endregion
        #region HealthManager Addr

        //--- Address -------------------------------------------------------------	
        private static ushort SMBUSREG_BASE = 0x00;
        /// <summary>
        /// All six hardware-monitor ports stay zero until CheckSIO reads the base address from the
        /// chip and derives them. HM_ReadByte and HM_WriteByte use them without checking that
        /// CheckSIO has run.
        /// </summary>
        private static ushort PAGE0_HM = 0x00;
        private static ushort INDEX0_HM = 0x00;
        private static ushort DATA0_HM = 0x00;
        private static ushort PAGE1_HM = 0x00;
        private static ushort INDEX1_HM = 0x00;
        private static ushort DATA1_HM = 0x00;

        #endregion
        #region Variables

        //--- External IO-INDEX ---------------------------------------------------
        private static byte bSrCfgRead;						// SRCFG5 shadow
        private static byte bSrCfgWrite;					// SRCFG5 for write
        //--- IO-INDEX Address for CA -------------------------------------------  
        public static string IniPath;

        #endregion
        //-------------------------------------------------------------------------
        #region Function List

        /*----------------------------------------------------------------------------
        * Base function
        *----------------------------------------------------------------------------*/
        public static bool MideroHwCtrl_Load()
        {
            // Open Platform Driver
            if (!InitDriver())
            {
                // Load Platform Driver
                if (!LoadDriver())
                {
                    // LoadDriver failed, so there is nothing to open. False is returned and
                    // nothing is logged on this path.
                    return false;
                }

                // Init Platform Driver
                if (!InitDriver())
                {
                    // The driver was loaded but InitDriver still failed. The caller gets the same
                    // false as for a load failure and cannot tell the two apart.
                    return false;
                }
            }

            // LogInfo
            LogInfo("MideroHwCtrl_Load OK.");

            // True means InitDriver succeeded, either at once or after LoadDriver. CheckSIO and
            // every port method below depend on the driver being open.
            return true;
        }

        //-------------------------------------------------------------------------
        public static void MideroHwCtrl_UnLoad()
        {
            // LogInfo
            LogInfo("Release Driver.");

            // ReleaseDriver runs before UnLoadDriver, the reverse of MideroHwCtrl_Load, where the
            // driver is loaded before InitDriver opens it.
            ReleaseDriver();

            UnLoadDriver();
        }
        #endregion
        #region Hw I/O Access
        
        //-------------------------------------------------------------------------        
        public static byte InPortB(ushort Port)
        {
            // Holding HmAccessLock means this single read cannot fall between the index write and
            // data access of a sequence another thread or process runs under the same mutex.
            HmAccessLock.WaitOne();

            byte bData;
            inportb(Port, out bData);

            HmAccessLock.ReleaseMutex();

            return bData;
        }

        //-------------------------------------------------------------------------     
        public static void OutPortB(ushort Port, byte Data)
        {
            // Same locking as InPortB. The byte goes straight to outportb, with no read-back.
            HmAccessLock.WaitOne();

            outportb(Port, Data);

            HmAccessLock.ReleaseMutex();
        }

        //-------------------------------------------------------------------------        
        public static void InPortBuffer(ushort Port, ref byte[] Buffer, uint StartIndex, uint Length)
        {
            // Buffer, StartIndex and Length pass unchanged to inportbuffer. This wrapper adds only
            // the mutex and does no range check of its own.
            HmAccessLock.WaitOne();

            inportbuffer(Port, ref Buffer, StartIndex, Length);

            HmAccessLock.ReleaseMutex();
        }

        //-------------------------------------------------------------------------     
        public static void OutPortBuffer(ushort Port, byte[] Buffer, uint StartIndex, uint Length)
        {
            // Like InPortBuffer, but for writes. Buffer is passed by value because outportbuffer
            // only reads from it.
            HmAccessLock.WaitOne();

            outportbuffer(Port, Buffer, StartIndex, Length);

            HmAccessLock.ReleaseMutex();
        }

        //-------------------------------------------------------------------------
        public struct NUVDRV_IOACCESS_CONFIG
        {
            /// <summary>
            /// One step of an open or close sequence: each byte of Cmds is written, in array order,
            /// to Port. An entry whose Cmds is null is skipped.
            /// </summary>
            public ushort Port;
            public byte[] Cmds;
        };

        //-------------------------------------------------------------------------        
        public static byte IdxInPortB(ushort IndexPort, ushort DataPort, byte Index,
            NUVDRV_IOACCESS_CONFIG[] OpenConfig, NUVDRV_IOACCESS_CONFIG[] CloseConfig)
        {
            // 0xFF is only a starting value. inportb takes bData as an out argument, so it always
            // assigns the byte before it is returned.
            byte bData = 0xFF;

            // One lock hold spans the open sequence, the index/data pair and the close sequence.
            // Another holder of HmAccessLock cannot re-point IndexPort between the index write and
            // the data read.
            HmAccessLock.WaitOne();

            // Entries run in array order. For example {Port = P, Cmds = {a, b}} followed by {Port
            // = Q, Cmds = {c}} writes a then b to P, then c to Q. A null or empty array sends no
            // open sequence.
            if (OpenConfig != null)
            {
                for (int i = 0; i < OpenConfig.Length; i++)
                {
                    if (OpenConfig[i].Cmds != null)
                    {
                        for (int j = 0; j < OpenConfig[i].Cmds.Length; j++)
                        {
                            outportb(OpenConfig[i].Port, OpenConfig[i].Cmds[j]);
                        }
                    }
                }
            }

            // The chip answers a DataPort read with the register most recently selected through
            // IndexPort, so the index write must come first.
            outportb(IndexPort, Index);                             
            inportb(DataPort, out bData);                  

            // The close sequence runs after the read but still under the lock, with the same
            // ordering and null rules as the open sequence.
            if (CloseConfig != null)
            {
                for (int i = 0; i < CloseConfig.Length; i++)
                {
                    if (CloseConfig[i].Cmds != null)
                    {
                        for (int j = 0; j < CloseConfig[i].Cmds.Length; j++)
                        {
                            outportb(CloseConfig[i].Port, CloseConfig[i].Cmds[j]);
                        }
                    }
                }
            }

            HmAccessLock.ReleaseMutex();

            return bData;
        }
        
        //-------------------------------------------------------------------------        
        public static void IdxOutPortB(ushort IndexPort, ushort DataPort, byte Index, byte Data,
            NUVDRV_IOACCESS_CONFIG[] OpenConfig, NUVDRV_IOACCESS_CONFIG[] CloseConfig)
        {
            // Same framing as IdxInPortB: open sequence, index write, data write, close sequence,
            // all inside one hold of HmAccessLock.
            HmAccessLock.WaitOne();

            if (OpenConfig != null)
            {
                for (int i = 0; i < OpenConfig.Length; i++)
                {
                    if (OpenConfig[i].Cmds != null)
                    {
                        for (int j = 0; j < OpenConfig[i].Cmds.Length; j++)
                        {
                            outportb(OpenConfig[i].Port, OpenConfig[i].Cmds[j]);
                        }
                    }
                }
            }

            outportb(IndexPort, Index); 
            // Data lands in the register Index selected just before. Swapping the two writes would
            // store Data into whatever register was selected earlier.
            outportb(DataPort, Data);                            

            if (CloseConfig != null)
            {
                for (int i = 0; i < CloseConfig.Length; i++)
                {
                    if (CloseConfig[i].Cmds != null)
                    {
                        for (int j = 0; j < CloseConfig[i].Cmds.Length; j++)
                        {
                            outportb(CloseConfig[i].Port, CloseConfig[i].Cmds[j]);
                        }
                    }
                }
            }

            HmAccessLock.ReleaseMutex();
        }

        //-------------------------------------------------------------------------        
        public static bool PageInPortB(ushort PagePort, ushort IndexPort, ushort DataPort,
            byte Page, byte Index, out byte Data, bool LockMechanism)
        {			
            byte bData;
            // Data is 0xFF on every false return. Only a true return means Data came from
            // DataPort, and on the LockMechanism-free path that is always the case.
            Data = 0xFF;

            // The claim, select, read and release steps all fall under this one hold, and every
            // return path below releases it.
            HmAccessLock.WaitOne();

            // With LockMechanism set, the page port works as an ownership flag: 0xFF reads as
            // free, and writing Page then reading it back claims it. Without it, page and index
            // are written, data is read, nothing is checked, and true is returned.
            if (LockMechanism)
            {                
                inportb(PagePort, out bData);                   //0x032E, 0x02
                // If the page port reads anything but 0xFF, the method gives up before writing to
                // any port.
                if (bData != 0xFF)
                {
                    // Error Log
                    HmAccessLock.ReleaseMutex();
                    return false;
                }

                outportb(PagePort, Page);                        //0x032E, 0x02
                inportb(PagePort, out bData);                   //0x032E, 0x02
                // Reading the page back confirms the claim. A mismatch returns false without
                // writing 0xFF to the page port.
                if (bData != Page)
                {
                    // Error Log
                    HmAccessLock.ReleaseMutex();
                    return false;
                }

                // Once the page is claimed, a failed index check writes 0xFF to release it.
                inportb(IndexPort, out bData);                  //0x032F, 0x2E
                // The index port must also read 0xFF before it is written, the same free test the
                // page port passed.
                if (bData != 0xFF)
                {
                    // Error Log
                    outportb(PagePort, 0xFF);                    //0x032E, 0x02
                    HmAccessLock.ReleaseMutex();
                    return false;
                }

                outportb(IndexPort, Index);                      //0x032F, 0x2E
                inportb(IndexPort, out bData);                  //0x032F, 0x2E
                // Reading the index back confirms the register selection before DataPort is
                // touched.
                if (bData != Index)
                {
                    // Error Log
                    outportb(PagePort, 0xFF);                    //0x032E, 0x02
                    HmAccessLock.ReleaseMutex();
                    return false;
                }

                // Data is overwritten with the chip's value only here on the checked path.
                inportb(DataPort, out Data);                    //0x032F

                // Writing 0xFF returns the page port to the free value that the next caller's
                // first check looks for.
                outportb(PagePort, 0xFF);                        //0x032E, 0x02
            }
            else
            {               
                // PAGE AUTO POWER DOWN                   
                outportb(PagePort, Page);                        //0x032E, 0x02
       
                // INDEX AUTO POWER DOWN
                outportb(IndexPort, Index);                      //0x032F, 0x2E

                // No read-back happens on this path, so the method returns true whatever the ports
                // hold.
                inportb(DataPort, out Data);                    //0x032F
            }

            HmAccessLock.ReleaseMutex();

            return true;
        }
  
        //-------------------------------------------------------------------------        
        public static bool PageOutPortB(ushort PagePort, ushort IndexPort, ushort DataPort,
            byte Page, byte Index, byte Data, bool LockMechanism)
        {           
            // Same claim, select and release protocol as PageInPortB, ending in a write of Data
            // instead of a read. bData_CompImage holds each read-back that is compared against the
            // expected value.
            byte bData_CompImage;

            HmAccessLock.WaitOne();

            if (LockMechanism)
            {
                inportb(PagePort, out bData_CompImage);         //0x032E, 0x02
                // A page port not reading 0xFF means no claim is attempted and nothing is written.
                if (bData_CompImage != 0xFF)
                {
                    // Error Log
                    HmAccessLock.ReleaseMutex();
                    return false;
                }

                outportb(PagePort, Page);                        //0x032E, 0x02
                inportb(PagePort, out bData_CompImage);         //0x032E, 0x02
                // The page read-back must equal Page. On mismatch the method returns false without
                // writing 0xFF.
                if (bData_CompImage != Page)
                {
                    // Error Log
                    HmAccessLock.ReleaseMutex();
                    return false;
                }

                inportb(IndexPort, out bData_CompImage);        //0x032F
                // The index port must read 0xFF before selection. From here on, every failure
                // first writes 0xFF to release the page.
                if (bData_CompImage != 0xFF)
                {
                    // Error Log
                    outportb(PagePort, 0xFF);                    //0x032E, 0x02
                    HmAccessLock.ReleaseMutex();
                    return false;
                }

                outportb(IndexPort, Index);                      //0x032F, 0x2E
                inportb(IndexPort, out bData_CompImage);        //0x032F
                // The index read-back must match before Data is written, so Data never goes to an
                // unconfirmed register.
                if (bData_CompImage != Index)
                {
                    // Error Log
                    outportb(PagePort, 0xFF);                    //0x032E, 0x02
                    HmAccessLock.ReleaseMutex();
                    return false;
                }

                // This write happens only after both the page and the index have been confirmed.
                outportb(DataPort, Data);                       //0x032F

                // PAGE AUTO POWER DOWN  
                outportb(PagePort, 0xFF);                        //0x032E, 0x02
            }
            else
            {
                // PAGE AUTO POWER DOWN                   
                outportb(PagePort, Page);                        //0x032E, 0x02

                // INDEX AUTO POWER DOWN
                outportb(IndexPort, Index);                      //0x032F, 0x2E

                // On the unchecked path true is returned even though no read-back verified Page or
                // Index.
                outportb(DataPort, Data);                      //0x032F
            }

            HmAccessLock.ReleaseMutex();            

            return true;
        }

        //-------------------------------------------------------------------------
        public static byte HmIdxInPortB(ushort IndexPort, ushort DataPort,
            byte BankIdx, byte Bank, byte Index)
        {
            // The bank select and the register access share one index/data pair. BankIdx selects
            // the bank-select register, Bank is written into it, then Index picks a register
            // within that bank. For example BankIdx = s, Bank = 1, Index = r reads register r of
            // bank 1.
            byte bData = 0xFF;

            // The lock keeps the four accesses together. The chosen bank stays selected after the
            // call, because nothing restores the previous bank.
            HmAccessLock.WaitOne();

            outportb(IndexPort, BankIdx);
            outportb(DataPort, Bank);
            outportb(IndexPort, Index);
            inportb(DataPort, out bData);

            HmAccessLock.ReleaseMutex();

            return bData;
        }

        //-------------------------------------------------------------------------
        public static void HmIdxOutPortB(ushort IndexPort, ushort DataPort,
            byte BankIdx, byte Bank, byte Index, byte Data)
        {
            // Same four-step bank select as HmIdxInPortB, with the last step writing Data instead
            // of reading.
            HmAccessLock.WaitOne();

            outportb(IndexPort, BankIdx);
            outportb(DataPort, Bank);
            outportb(IndexPort, Index);
            // Data goes to the register Index selected in the bank just written.
            outportb(DataPort, Data);

            HmAccessLock.ReleaseMutex();
        }
        #endregion
        #region GPIO MAP
        //-------------------------------------------------------------------------
        /* >>>>>>>>>> PortId >>>>>>>>>>
         * define GPIO0          0
         * define GPIO1          1
         * define GPIO2          2
         * define GPIO3          3
         * define GPIO4          4
         * define GPIO5          5
         * define GPIO6          6
         * define GPIO7          7
         * define GPIO8          8
         * <<<<<<<<<< PortId <<<<<<<<<<
         *
         * >>>>>>>>>> BitId >>>>>>>>>>
         * define GPIO_BIT0      0
         * define GPIO_BIT1      1
         * define GPIO_BIT2      2
         * define GPIO_BIT3      3
         * define GPIO_BIT4      4
         * define GPIO_BIT5      5
         * define GPIO_BIT6      6
         * define GPIO_BIT7      7
         * <<<<<<<<<< BitId <<<<<<<<<< 
         * 
         * >>>>>>>>>> Direction >>>>>>>>>>
         * define GPIO_OUT       0
         * define GPIO_IN        1
         * <<<<<<<<<< Direction <<<<<<<<<<
          
         NCT6116D/NCT6112D
         GPIO0  GPIO1  GPIO2  GPIO3  GPIO4  GPIO5  GPIO6  GPIO7  GPIO8
  EFER   7      7      7      7      7      7      7      7      7 
  Bank                                               9      9      9
  CRE0  (30)   (30)   (30)   (30)   (30)   (30)   (30)        
  EFDR   7      7      7      7      7      7      7           C 
  EFIR  224    225    226    227    228    229    230    
        240    241    243    244    245    246    248    
*/

        //-------------------------------------------------------------------------
        public static bool _EnableGPIO(int PortId, int BitId)
        {
            // share array with offset.
            byte data = 0xFF;

            // Lock
            HwAccessLock.WaitOne();

            // The whole enable sequence runs under HwAccessLock, which in this class only
            // _EnableGPIO takes. Work is done only for NCT6116. For any other CHIP, and for a
            // PortId outside 0 to 8, nothing is written and true is still returned.
            if (CHIP == WBCHIP.NCT6116)
            {// NCT6116D/NCT6112D

                // Each port follows three phases. First it selects logical device 0x07 and sets
                // bit PortId of register 0x30. Then it sets or clears that port's pin-multiplexing
                // bits. Last it selects logical device 0x08 and clears bit BitId of a per-port
                // register: 0xE0 + PortId for ports 0 to 5, 0xE6 or 0xE7 for port 6, 0xE8 for port
                // 7, 0xE9 for port 8. For example PortId 3, BitId 2 sets 0x08 in 0x30 and clears
                // 0x04 in 0xE3.
                switch (PortId)
                {
                    case 0x00:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0x30);                         //Enable
                        inportb(EFDR, out data);
                        // A read-modify-write keeps the enable bits of the other ports; PortId 0
                        // ORs in 0x01.
                        data = (byte)(data | (1 << PortId));
                        outportb(EFDR, data);
                        // Set pin multiplexed with GPIO
                        outportb(EFIR, 0x1D);
                        inportb(EFDR, out data);
                        // Port 0 clears this bit in 0x1D, then bits 2 and 3 of 0x1C, before the
                        // default step.
                        data = (byte)(data & (~(1 << 0x04)));  //Bit4 = 0
                        outportb(EFDR, data);
                        outportb(EFIR, 0x1C);
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << 0x02 | 1 << 0x03)));  // Bit2, Bit3 = 0
                        outportb(EFDR, data);
                        //set default value
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        // Logical device 0x08 must be selected again, because the enable phase
                        // left 0x07 selected and register 0xE0 is read from whichever logical
                        // device the 0x07 index last chose.
                        outportb(EFDR, 0x08);
                        outportb(EFIR, 0xE0);                         //Enable
                        inportb(EFDR, out data);
                        // Only bit BitId is cleared; BitId 5, for example, masks with ~0x20. A
                        // BitId from 8 to 31 produces a mask with no bit inside the byte, so the
                        // register is written back unchanged.
                        data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    // Port 1 uses the same phases. Its multiplexing is bit 7 of 0x1C and bits 0
                    // and 1 of 0x1D, and its default register is 0xE1.
                    case 0x01:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0x30);                         //Enable
                        inportb(EFDR, out data);
                        // PortId 1 ORs 0x02 into register 0x30, leaving port 0's bit as it was.
                        data = (byte)(data | (1 << PortId));
                        outportb(EFDR, data);
                        // Set pin multiplexed with GPIO
                        outportb(EFIR, 0x1C);
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << 0x07)));  //Bit7 = 0
                        outportb(EFDR, data);
                        outportb(EFIR, 0x1D);
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << 0x00 | 1 << 0x01)));  //Bit0, Bit1 = 0
                        outportb(EFDR, data);
                        //set default value
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x08);
                        outportb(EFIR, 0xE1);                         //Enable
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    // Port 2 multiplexing clears bit 7 of 0x2B and bit 1 of 0x1C; its default
                    // register is 0xE2.
                    case 0x02:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0x30);                         //Enable
                        inportb(EFDR, out data);
                        // PortId 2 ORs 0x04 into the enable register.
                        data = (byte)(data | (1 << PortId));
                        outportb(EFDR, data);
                        // Set pin multiplexed with GPIO
                        outportb(EFIR, 0x2B);
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << 0x07)));  //Bit7 = 0
                        outportb(EFDR, data);
                        outportb(EFIR, 0x1C);
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << 0x01)));  //Bit1 = 0
                        outportb(EFDR, data);
                        //set default value
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x08);
                        outportb(EFIR, 0xE2);                         //Enable
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    // Ports 3 and 4 both clear bits 4 and 5 of 0x1A. They differ only in the
                    // enable bit, 0x08 or 0x10, and in the default register, 0xE3 or 0xE4.
                    case 0x03:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0x30);                         //Enable
                        inportb(EFDR, out data);
                        data = (byte)(data | (1 << PortId));
                        outportb(EFDR, data);
                        // Set pin multiplexed with GPIO
                        outportb(EFIR, 0x1A);
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << 0x4 | 1 << 0x5)));  //Bit4, Bit5 = 0
                        outportb(EFDR, data);
                        //set default value
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x08);
                        outportb(EFIR, 0xE3);                         //Enable
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    // Port 4 repeats port 3's multiplexing write, so enabling either port leaves
                    // those two bits of 0x1A cleared for both.
                    case 0x04:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0x30);                         //Enable
                        inportb(EFDR, out data);
                        data = (byte)(data | (1 << PortId));
                        outportb(EFDR, data);
                        // Set pin multiplexed with GPIO
                        outportb(EFIR, 0x1A);
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << 0x04 | 1 << 0x05)));  //Bit4, Bit5 = 0
                        outportb(EFDR, data);
                        //set default value
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x08);
                        outportb(EFIR, 0xE4);                         //Enable
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    // Port 5 is the first port whose multiplexing depends on BitId. Bits 0 and 1
                    // clear bit 4 of 0x2F and set bit 3 of 0x1A. Bits 2 and 3 clear bit 4 of 0x2F
                    // and bit 2 of 0x1A. Bits 4 and 5 set bit 1 or bit 0 of 0x1A. Bits 6 and 7 set
                    // bit 7 or bit 6 of 0x1B. Any other BitId skips multiplexing entirely.
                    case 0x05:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0x30);                         //Enable
                        inportb(EFDR, out data);
                        // PortId 5 ORs 0x20 into register 0x30 of logical device 0x07.
                        data = (byte)(data | (1 << PortId));
                        outportb(EFDR, data);
                        // Set pin multiplexed with GPIO
                        if (BitId == 0x00)
                        {
                            outportb(EFIR, 0x2F);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x04)));  //Bit4 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x1A);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x03));  // Bit3 = 1
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x01)
                        {
                            outportb(EFIR, 0x2F);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x04)));  //Bit4 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x1A);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x03));  // Bit3 = 1
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x02)
                        {
                            outportb(EFIR, 0x2F);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x04)));  //Bit4 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x1A);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x02)));  //Bit2 = 0
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x03)
                        {
                            outportb(EFIR, 0x2F);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x04)));  //Bit4 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x1A);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x02)));  //Bit2 = 0
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x04)
                        {
                            outportb(EFIR, 0x1A);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x01));  // Bit1 = 1
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x05)
                        {
                            outportb(EFIR, 0x1A);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x00));  // Bit0 = 1
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x06)
                        {
                            outportb(EFIR, 0x1B);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x7));  // Bit7 = 1
                            outportb(EFDR, data);
                            // BitId 6 also switches to logical device 0x0E and clears bit 6 of its
                            // 0xE6 register. That leaves 0x0E selected, and it is the default
                            // step's device-selection write below that returns to 0x08.
                            outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);
                            outportb(EFDR, 0x0E);               // SP1/FAN4 Selection, latch to GP56
                            outportb(EFIR, 0xE6);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x06)));  // Bit6 = 0
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x07)
                        {
                            outportb(EFIR, 0x1B);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x06));  // Bit6 = 1
                            outportb(EFDR, data);
                        }
                        //set default value
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        // The default step runs for every port 5 BitId. Its register is 0xE5 in
                        // logical device 0x08.
                        outportb(EFDR, 0x08);
                        outportb(EFIR, 0xE5);                         //Enable
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    // Port 6 multiplexing works as follows. Bits 0 to 2 set bit 5, 4 or 3 of 0x1B.
                    // Bits 3 and 4 clear bits 0 and 1 of 0x1B and bit 1 of 0x2A. Bits 5 and 6
                    // clear bit 2 of 0x2F and set bit 6 or 5 of 0x1C. Bit 7 clears bit 2 of 0x27
                    // and sets bit 4 of 0x1C.
                    case 0x06:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0x30);                         //Enable
                        inportb(EFDR, out data);
                        // PortId 6 ORs 0x40 into the enable register.
                        data = (byte)(data | (1 << PortId));
                        outportb(EFDR, data);
                        // Set pin multiplexed with GPIO
                        if (BitId == 0x00)
                        {
                            outportb(EFIR, 0x1B);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x05));  // Bit5 = 1
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x01)
                        {
                            outportb(EFIR, 0x1B);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x04));  // Bit4 = 1
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x02)
                        {
                            outportb(EFIR, 0x1B);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x03));  // Bit3 = 1
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x03)
                        {
                            outportb(EFIR, 0x1B);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x00 | 1 << 0x01)));  // Bit0, Bit1 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x2A);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x01)));  // Bit1 = 0
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x04)
                        {
                            outportb(EFIR, 0x1B);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x00 | 1 << 0x01)));  // Bit0, Bit1 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x2A);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x01)));  // Bit1 = 0
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x05)
                        {
                            outportb(EFIR, 0x2F);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x02)));  // Bit2 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x1C);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x06));  // Bit6 = 1
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x06)
                        {
                            outportb(EFIR, 0x2F);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x02)));  // Bit2 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x1C);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x05));  // Bit5 = 1
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x07)
                        {
                            outportb(EFIR, 0x27);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x02)));  // Bit2 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x1C);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x04));  // Bit4 = 1
                            outportb(EFDR, data);
                        }
                        //set default value if Bit2~Bit6 is not GPIO
                        if (BitId == 7)
                        {
                            // BitId 7 is the only case whose default step uses register 0xE7
                            // instead of 0xE6.
                            outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                            outportb(EFDR, 0x08);
                            outportb(EFIR, 0xE7);                         //Enable
                            inportb(EFDR, out data);
                            // Masking with 0x1F clears bits 5, 6 and 7 together and keeps bits 0
                            // to 4. For example 0xFF becomes 0x1F, and 0xA3 becomes 0x03.
                            data = (byte)(data & 0x1f);
                            outportb(EFDR, data);
                        }
                        else
                        {
                            outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                            outportb(EFDR, 0x08);
                            outportb(EFIR, 0xE6);                         //Enable
                            inportb(EFDR, out data);
                            // Every other port 6 BitId clears only its own bit in 0xE6; BitId 2,
                            // for example, turns 0xFF into 0xFB.
                            data = (byte)(data & (~(1 << BitId)));
                            outportb(EFDR, data);
                        }
                        break;

                    // Port 7 multiplexing clears bit 1 of 0x2F and bit 5 of 0x2B. Its default
                    // register is 0xE8 in logical device 0x08.
                    case 0x07:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0x30);                         //Enable
                        inportb(EFDR, out data);
                        // PortId 7 ORs 0x80, the top bit of register 0x30.
                        data = (byte)(data | (1 << PortId));
                        outportb(EFDR, data);
                        // Set pin multiplexed with GPIO
                        outportb(EFIR, 0x2F);
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << 0x01)));  //Bit1 = 0
                        outportb(EFDR, data);
                        outportb(EFIR, 0x2B);
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << 0x05)));  //Bit5 = 0
                        outportb(EFDR, data);
                        //set default value
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x08);
                        outportb(EFIR, 0xE8);                         //Enable
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    case 0x08:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        // Port 8 is enabled in logical device 0x09, not 0x07. Only its default
                        // step returns to logical device 0x08.
                        outportb(EFDR, 0x09);
                        outportb(EFIR, 0x30);                         //Enable
                        inportb(EFDR, out data);
                        // In C#, shift binds less tightly than subtraction, so this is 1 <<
                        // (PortId - 8). For PortId 8 it sets bit 0 (0x01) of register 0x30 in
                        // logical device 0x09.
                        data = (byte)(data | (1 << PortId - 8));
                        outportb(EFDR, data);
                        // Set pin multiplexed with GPIO
                        if (BitId == 0x00)
                        {
                            // Port 8 multiplexing depends on BitId. Bits 0 and 1 both set bit 4 of
                            // 0x2B. Bit 2 clears bit 3 of 0x2B. Bit 3 clears bit 2 of 0x2F. Bit 4
                            // clears bit 0 of 0x2D and sets bit 3 of 0x2A.
                            outportb(EFIR, 0x2B);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x04));  // Bit4 = 1
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x01)
                        {
                            outportb(EFIR, 0x2B);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x04));  // Bit4 = 1
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x02)
                        {
                            outportb(EFIR, 0x2B);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x03)));  // Bit3 = 0
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x03)
                        {
                            outportb(EFIR, 0x2F);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x02)));  // Bit2 = 0
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x04)
                        {
                            outportb(EFIR, 0x2D);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x00)));  // Bit0 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x2A);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x03));  // Bit3 = 1
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x05)
                        {
                            // BitId 5 writes no multiplexing register. It selects logical device
                            // 0x0E and sets bit 7 of that device's 0xE6. The default step's
                            // device-selection write then returns to 0x08.
                            outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                            outportb(EFDR, 0x0E);					      //SP2 Selection at Logic Device 0E
                            outportb(EFIR, 0xE6);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x07));  // Bit7 = 1
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x06)
                        {
                            // BitId 6 clears four bits across 0x2F, 0x1A, 0x1B and 0x1C before the
                            // default step.
                            outportb(EFIR, 0x2F);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x02)));  // Bit2 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x1A);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x07)));  // Bit7 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x1B);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x02)));  // Bit2 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x1C);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x07)));  // Bit7 = 0
                            outportb(EFDR, data);
                        }
                        else if (BitId == 0x07)
                        {
                            // BitId 7 clears bit 2 of 0x2F and sets bit 3 of 0x1D.
                            outportb(EFIR, 0x2F);
                            inportb(EFDR, out data);
                            data = (byte)(data & (~(1 << 0x02)));  // Bit2 = 0
                            outportb(EFDR, data);
                            outportb(EFIR, 0x1D);
                            inportb(EFDR, out data);
                            data = (byte)(data | (1 << 0x03));  // Bit3 = 1
                            outportb(EFDR, data);
                        }
                        //set default value
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x08);
                        // Port 8's default register is 0xE9 of logical device 0x08, one past port
                        // 7's 0xE8.
                        outportb(EFIR, 0xE9);                         //Enable
                        inportb(EFDR, out data);
                        data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    default:
                        // An unknown PortId writes nothing but still reaches the mutex release and
                        // the true return below.
                        break;
                }
            }

            // Unlock
            HwAccessLock.ReleaseMutex();

            // Every path returns true, so the result says nothing about whether any register was
            // written.
            return true;
        }

        //-------------------------------------------------------------------------
        public static byte _GetGpioMode(int PortId, int BitId)
        {
            // share array with offset.
            byte data = 0xFF;

            // Reads one bit of a direction register. For ports 0 to 7 the register is 0xE0 + 4 ×
            // PortId in logical device 0x07, so port 2 reads 0xE8 and port 7 reads 0xFC. Port 8
            // reads 0xF0 of logical device 0x09. The result follows the GPIO_OUT = 0 / GPIO_IN = 1
            // values listed in the map above.
            if (CHIP == WBCHIP.NCT6116)
            {// NCT6116D/NCT6112D

                switch (PortId)
                {
                    case 0x00:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xE0);                         //Direction
                        inportb(EFDR, out data);
                        // The bit is reduced to 0 or 1; a register value of 0x24 gives 1 for BitId
                        // 2 and 0 for BitId 0. A BitId from 8 to 31 tests no bit inside the byte
                        // and always yields 0.
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x01:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xE4);                         //Direction
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x02:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xE8);                         //Direction
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x03:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xEC);                         //Direction
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x04:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xF0);                         //Direction
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x05:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xF4);                         //Direction
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x06:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xF8);                         //Direction
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x07:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xFC);                         //Direction
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x08:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        // Port 8 is the only port read from logical device 0x09. Its direction
                        // register there is 0xF0.
                        outportb(EFDR, 0x09);
                        outportb(EFIR, 0xF0);                         //Direction
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    default:
                        break;
                }
            }

            // 0xFF is returned only for a PortId outside 0 to 8, or a chip other than NCT6116; a
            // valid bit read can only give 0 or 1.
            return data;
        }

        //-------------------------------------------------------------------------
        public static bool _SetGpioMode(int PortId, int BitId, byte Direction)
        {
            byte data = 0xFF;

            // Each port gets two read-modify-writes. The first changes the direction bit in the
            // same register _GetGpioMode reads. The second changes the bit in logical device 0x0F
            // register 0xE0 + PortId, the one commented Polarity Invert. PortId outside 0 to 8, or
            // another chip, writes nothing.
            if (CHIP == WBCHIP.NCT6116)
            {// NCT6116D/NCT6112D

                switch (PortId)
                {
                    case 0x00:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xE0);                         //Direction
                        inportb(EFDR, out data);
                        // Direction 0 clears the bit. Any nonzero value sets it, not only 1, so 2
                        // and 0xFF act as input.
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);

                        // The device selection must be repeated, because the invert register
                        // belongs to logical device 0x0F. After this case the chip is left with
                        // 0x0F selected.
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x0F);
                        outportb(EFIR, 0xE0);                         //Polarity Invert
                        inportb(EFDR, out data);
                        // The invert bit is cleared only when Direction is 0. For any other
                        // Direction the byte just read is written back unchanged.
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    case 0x01:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xE4);                         //Direction
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);

                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x0F);
                        outportb(EFIR, 0xE1);                         //Polarity Invert
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    case 0x02:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xE8);                         //Direction
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);

                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x0F);
                        outportb(EFIR, 0xE2);                         //Polarity Invert
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    case 0x03:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xEC);                         //Direction
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);

                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x0F);
                        outportb(EFIR, 0xE3);                         //Polarity Invert
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    case 0x04:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xF0);                         //Direction
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);

                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x0F);
                        outportb(EFIR, 0xE4);                         //Polarity Invert
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    case 0x05:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xF4);                         //Direction
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);

                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x0F);
                        outportb(EFIR, 0xE5);                         //Polarity Invert
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    case 0x06:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xF8);                         //Direction
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);

                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x0F);
                        outportb(EFIR, 0xE6);                         //Polarity Invert
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    case 0x07:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xFC);                         //Direction
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);

                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x0F);
                        outportb(EFIR, 0xE7);                         //Polarity Invert
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    case 0x08:
                        // Port 8's direction bit is in logical device 0x09 register 0xF0. Its
                        // invert bit, like the other ports', is in logical device 0x0F, at 0xE8.
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x09);
                        outportb(EFIR, 0xF0);                         //Direction
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);

                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x0F);
                        outportb(EFIR, 0xE8);                         //Polarity Invert
                        inportb(EFDR, out data);
                        if (Direction == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        outportb(EFDR, data);
                        break;

                    default:
                        break;

                }
            }

            // True is returned on every path, including ports and chips for which nothing was
            // written.
            return true;
        }

        //-------------------------------------------------------------------------
        public static byte _GetGpioData(int PortId, int BitId)
        {
            // share array with offset.
            byte data = 0xFF;

            // Data registers sit one above the direction registers: 0xE1 + 4 × PortId in logical
            // device 0x07 for ports 0 to 7 (port 4 reads 0xF1), and 0xF1 of logical device 0x09
            // for port 8.
            if (CHIP == WBCHIP.NCT6116)
            {// NCT6116D/NCT6112D
                switch (PortId)
                {
                    case 0x00:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xE1);                         //Setting
                        inportb(EFDR, out data);
                        // A set bit gives 1 and a clear bit gives 0. A register value of 0x81
                        // gives 1 for BitId 0 and BitId 7, and 0 for BitId 1 to 6.
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x01:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xE5);                         //Setting
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x02:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xE9);                         //Setting
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x03:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xED);                         //Setting
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x04:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xF1);                         //Setting
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x05:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xF5);                         //Setting
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x06:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xF9);                         //Setting
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x07:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xFD);                         //Setting
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    case 0x08:
                        // Port 8's data register is 0xF1 of logical device 0x09, one above its
                        // direction register 0xF0.
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x09);
                        outportb(EFIR, 0xF1);                         //Setting
                        inportb(EFDR, out data);
                        if ((data & (1 << BitId)) == 0)
                            data = 0;
                        else
                            data = 1;
                        break;

                    default:
                        break;
                }
            }
            // Logged at debug level on every call, including the 0xFF result for an unknown port.
            // PortId 5, BitId 3 with the bit set logs "2, GP53, data=0x1".
            LogDebug(string.Format("2, GP{0:d}{1:d}, data=0x{2:X}", PortId, BitId, data));

            // The result is 0 or 1 for a handled port, or 0xFF when no case ran.
            return data;
        }
        
        //-------------------------------------------------------------------------
        public static bool _SetGpioData(int PortId, int BitId, byte Data)
        {
            // share array with offset.
            byte data = 0xFF;       

            // Writes one bit of the same register _GetGpioData reads. The read-modify-write keeps
            // the other seven pins of the port as they were.
            if (CHIP == WBCHIP.NCT6116)
            {// NCT6116D/NCT6112D
                switch (PortId)
                {
                    case 0x00:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xE1);                         //Setting
                        inportb(EFDR, out data);
                        // Data 0 clears the bit; any other value sets it, so 2 or 0xFF act like 1.
                        // For example register 0x10 with BitId 0 and Data 1 becomes 0x11.
                        if (Data == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);
                        break;

                    case 0x01:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xE5);                         //Setting
                        inportb(EFDR, out data);
                        if (Data == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);
                        break;

                    case 0x02:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xE9);                         //Setting
                        inportb(EFDR, out data);
                        if (Data == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);
                        break;

                    case 0x03:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xED);                         //Setting
                        inportb(EFDR, out data);
                        if (Data == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);
                        break;

                    case 0x04:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xF1);                         //Setting
                        inportb(EFDR, out data);
                        if (Data == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);
                        break;

                    case 0x05:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xF5);                         //Setting
                        inportb(EFDR, out data);
                        if (Data == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);
                        break;

                    case 0x06:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xF9);                         //Setting
                        inportb(EFDR, out data);
                        if (Data == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);
                        break;

                    case 0x07:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        outportb(EFDR, 0x07);
                        outportb(EFIR, 0xFD);                         //Setting
                        inportb(EFDR, out data);
                        if (Data == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);
                        break;

                    case 0x08:
                        outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                        // Port 8 is written in logical device 0x09, register 0xF1.
                        outportb(EFDR, 0x09);
                        outportb(EFIR, 0xF1);                         //Setting
                        inportb(EFDR, out data);
                        if (Data == 0)
                            data = (byte)(data & (~(1 << BitId)));
                        else
                            data = (byte)(data | (1 << BitId));
                        outportb(EFDR, data);
                        break;

                    default:
                        break;
                }
            }

            // True is returned on every path, as with the other GPIO setters.
            return true;
        }
        #endregion

        #region Hw Monitor Access

        //-------------------------------------------------------------------------
        public static byte LpcInPortB(ushort IndexPort, ushort DataPort,
            byte LogicalDeviceNo, byte Index, NUVDRV_IOACCESS_CONFIG[] OpenConfig,
            NUVDRV_IOACCESS_CONFIG[] CloseConfig)
        {
            // Reads register Index of logical device LogicalDeviceNo through an index/data pair,
            // wrapped in optional open and close sequences. 0xFF is replaced by inportb's out
            // value.
            byte bData = 0xFF;

            // One lock hold covers the open sequence, the device select, the register read and the
            // close sequence.
            HmAccessLock.WaitOne();

            // Same open-sequence rules as IdxInPortB: entries run in array order, each byte goes
            // to its entry's Port, and null arrays or null Cmds are skipped.
            if (OpenConfig != null)
            {
                for (int i = 0; i < OpenConfig.Length; i++)
                {
                    if (OpenConfig[i].Cmds != null)
                    {
                        for (int j = 0; j < OpenConfig[i].Cmds.Length; j++)
                        {
                            outportb(OpenConfig[i].Port, OpenConfig[i].Cmds[j]);
                        }
                    }
                }
            }

            // The logical device is selected after the open sequence and before Index, so Index
            // addresses a register of LogicalDeviceNo and not of whatever device was selected
            // before.
            outportb(IndexPort, LPC_LOGICAL_DEVICE_OFFSET);          // Logical Device Select           
            outportb(DataPort, LogicalDeviceNo);                     // LDN

            outportb(IndexPort, Index);                             
            // The read returns register Index of the device just selected.
            inportb(DataPort, out bData);                  

            // The close sequence runs after the read, still under the lock.
            if (CloseConfig != null)
            {
                for (int i = 0; i < CloseConfig.Length; i++)
                {
                    if (CloseConfig[i].Cmds != null)
                    {
                        for (int j = 0; j < CloseConfig[i].Cmds.Length; j++)
                        {
                            outportb(CloseConfig[i].Port, CloseConfig[i].Cmds[j]);
                        }
                    }
                }
            }

            HmAccessLock.ReleaseMutex();

            return bData;
        }

        //-------------------------------------------------------------------------
        public static void LpcOutPortB(ushort IndexPort, ushort DataPort,
            byte LogicalDeviceNo, byte Index, byte Data, NUVDRV_IOACCESS_CONFIG[] OpenConfig,
            NUVDRV_IOACCESS_CONFIG[] CloseConfig)
        {
            // Same framing as LpcInPortB, ending with a data write instead of a read.
            HmAccessLock.WaitOne();

            if (OpenConfig != null)
            {
                for (int i = 0; i < OpenConfig.Length; i++)
                {
                    if (OpenConfig[i].Cmds != null)
                    {
                        for (int j = 0; j < OpenConfig[i].Cmds.Length; j++)
                        {
                            outportb(OpenConfig[i].Port, OpenConfig[i].Cmds[j]);
                        }
                    }
                }
            }

            // Selecting the device first means Data below lands in LogicalDeviceNo's register, not
            // in the device left selected by an earlier caller.
            outportb(IndexPort, LPC_LOGICAL_DEVICE_OFFSET);          // Logical Device Select           
            outportb(DataPort, LogicalDeviceNo);                     // LDN

            outportb(IndexPort, Index);                             
            // Data goes to register Index of LogicalDeviceNo. No read-back is done.
            outportb(DataPort, Data);                            

            if (CloseConfig != null)
            {
                for (int i = 0; i < CloseConfig.Length; i++)
                {
                    if (CloseConfig[i].Cmds != null)
                    {
                        for (int j = 0; j < CloseConfig[i].Cmds.Length; j++)
                        {
                            outportb(CloseConfig[i].Port, CloseConfig[i].Cmds[j]);
                        }
                    }
                }
            }

            HmAccessLock.ReleaseMutex();
        }

        #endregion
        #region Access

        //-------------------------------------------------------------------------
        public static bool CheckSIO()
        {           
            // Clear device ready
            IsDeviceReady = false;

            // At most two probes: EFER 0x4E on the first pass and 0x2E on the second. The first
            // pass that sees a chip returns at once, so 0x2E is tried only when both ID bytes at
            // 0x4E read 0xFF.
            for (byte times = 0; times < 2; times++)
            {
                if (times == 0)
                {
                    EFER = 0x4E;
                    LogDebug("Try 4E");
                }
                else
                {
                    EFER = 0x2E;
                    LogDebug("Try 2E");
                }

                // Initial EFIR and EFDR
                EFIR = EFER;          // EFIR (Index Port)
                // EFIR is EFER itself and EFDR is the next port, so a first pass at 0x4E gives
                // EFIR 0x4E and EFDR 0x4F.
                EFDR = (ushort)(EFER + 1);    // EFDR (Data Port)

                // Trigger Enter Extended Function Mode
                outportb(EFER, 0xAA);
                // These writes all go to EFER before any index access, and the ID reads below come
                // after them.
                outportb(EFER, 0x87);
                outportb(EFER, 0x87);

                // Chip ID
                byte chip_id_hi;
                byte chip_id_lo;

                // Chip ID
                outportb(EFIR, 0x20);
                // The ID registers are read through the EFIR/EFDR pair just set, so they refer to
                // the port being probed on this pass.
                inportb(EFDR, out chip_id_hi);

                // Chip Version
                outportb(EFIR, 0x21);
                inportb(EFDR, out chip_id_lo);

                // LogInfo
                LogInfo(string.Format("ChipID_Hi=0x{0:X}, ChipID_Lo=0x{1:X}.", chip_id_hi, chip_id_lo));

                // Both bytes reading 0xFF counts as no chip at this port. Any other pair counts as
                // found.
                if ((chip_id_hi != 0xFF) || (chip_id_lo != 0xFF))
                {
                    // Both branches set the same values, so any responding chip is treated as
                    // NCT6116 and marks the device ready.
                    if (chip_id_hi == 0xD2)	// NCT611XD
                    {
                        // Check chip version
                        CHIP = WBCHIP.NCT6116;
                        IsDeviceReady = true;
                    }
                    else
                    {
                        //assume NCT6116D
                        CHIP = WBCHIP.NCT6116;
                        IsDeviceReady = true;
                    }

                    // Hardware monitor base: logical device 0x0B, CR60 (MSB) and CR61 (LSB).
                    // Channel 0 has its page, index and data ports at base+0..2, channel 1 at
                    // base+4..6.
                    byte hm_base_hi;
                    byte hm_base_lo;
                    outportb(EFIR, LPC_LOGICAL_DEVICE_OFFSET);    //Device selection
                    outportb(EFDR, 0x0B);
                    outportb(EFIR, 0x60);
                    inportb(EFDR, out hm_base_hi);
                    outportb(EFIR, 0x61);
                    inportb(EFDR, out hm_base_lo);
                    // For example hm_base_hi 0x0A and hm_base_lo 0x00 give a base of 0x0A00. That
                    // makes PAGE0_HM 0x0A00, INDEX0_HM 0x0A01, DATA0_HM 0x0A02, PAGE1_HM 0x0A04,
                    // INDEX1_HM 0x0A05 and DATA1_HM 0x0A06; base + 3 is not assigned.
                    SMBUSREG_BASE = (ushort)(hm_base_hi << 8 | hm_base_lo);
                    PAGE0_HM = SMBUSREG_BASE;
                    INDEX0_HM = (ushort)(SMBUSREG_BASE + 1);
                    DATA0_HM = (ushort)(SMBUSREG_BASE + 2);
                    PAGE1_HM = (ushort)(SMBUSREG_BASE + 4);
                    INDEX1_HM = (ushort)(SMBUSREG_BASE + 5);
                    DATA1_HM = (ushort)(SMBUSREG_BASE + 6);

                    // EFER, EFIR and EFDR keep the port that answered. No exit sequence is written
                    // here, and the GPIO methods later use EFIR/EFDR directly without writing the
                    // entry bytes again.
                    return true;
                }
            }

            // After two empty probes, IsDeviceReady stays false and EFIR/EFDR keep 0x2E/0x2F from
            // the second pass. The hardware-monitor port fields and CHIP keep their earlier
            // values.
            return false;
        }
        #endregion
        #region HWM_Access
        /*----------------------------------------------------------------------------
        * HWM I/O Access
        *----------------------------------------------------------------------------*/
        //-------------------------------------------------------------------------
        public static bool HM_ReadByte(byte Channel, byte Page, byte Index, ref byte retData)
        {
            byte bData;

            //Select ADDR_INST(Page, INDEX)
            byte retry_i = 0x00;
            // Each pass writes Page, reads it back and stops on a match. retry_i runs from 0 to
            // 0xFF, so up to 256 attempts are made. It never wraps, because the 0xFF test returns
            // before the increment.
            while (true)
            {
                // Only CH0 selects the first port set; every other Channel value, not only CH1,
                // uses PAGE1_HM.
                if (Channel == CH0)
                {
                    outportb(PAGE0_HM, Page);
                    inportb(PAGE0_HM, out bData);
                }
                else
                {
                    outportb(PAGE1_HM, Page);
                    inportb(PAGE1_HM, out bData);
                }

                if (bData == Page)
                    break;

                // A page failure returns false with retData untouched and without writing 0xFF to
                // the page port. An index failure releases the page first.
                if (retry_i == 0xFF)
                {
                    return false;
                }
                retry_i++;
            }

            // The counter restarts, so the index stage gets its own 256 attempts whatever the page
            // stage used.
            retry_i = 0x00;
            while (true)
            {
                if (Channel == CH0)
                {
                    outportb(INDEX0_HM, Index);
                    inportb(INDEX0_HM, out bData);
                }
                else
                {
                    outportb(INDEX1_HM, Index);
                    inportb(INDEX1_HM, out bData);
                }

                // The index read-back must equal Index before the data port is read.
                if (bData == Index)
                    break;

                if (retry_i == 0xFF)
                {
                    outportb(Channel == CH0 ? PAGE0_HM : PAGE1_HM, 0xFF);
                    return false;
                }
                retry_i++;
            }

            // Data is read only after both Page and Index have read back as written.
            if (Channel == CH0)
            {
                inportb(DATA0_HM, out bData);
            }
            else
            {
                inportb(DATA1_HM, out bData);
            }

            // retData changes only on this success path, so a false return leaves the caller's
            // value as it was.
            retData = bData;

            // Writing 0xFF releases the page. It is the same value PageInPortB treats as free.
            if (Channel == CH0)
            {
                outportb(PAGE0_HM, 0xFF);
            }
            else
            {
                outportb(PAGE1_HM, 0xFF);
            }
            // True means Page and Index were both confirmed and retData holds the byte read.
            return true;
        }

        //-------------------------------------------------------------------------
        public static bool HM_WriteByte(byte Channel, byte Page, byte Index, byte Data)
        {
            // Same two retry stages as HM_ReadByte, each allowing up to 256 write/read-back
            // attempts, followed by a data write instead of a read.
            byte bData;

            //Select ADDR_INST(Page, INDEX)
            byte retry_i = 0x00;
            // A page that never reads back as Page returns false after 256 attempts, with no write
            // to the data port.
            while (true)
            {
                if (Channel == CH0)
                {
                    outportb(PAGE0_HM, Page);
                    inportb(PAGE0_HM, out bData);
                }
                else
                {
                    outportb(PAGE1_HM, Page);
                    inportb(PAGE1_HM, out bData);
                }               
                
                if (bData == Page)
                    break;

                if (retry_i == 0xFF)
                {
                    return false;
                }
                retry_i++;
            }

            // The index stage restarts its counter. On failure it releases the page before
            // returning false.
            retry_i = 0x00;
            while (true)
            {
                if (Channel == CH0)
                {
                    outportb(INDEX0_HM, Index);
                    inportb(INDEX0_HM, out bData);
                }
                else
                {
                    outportb(INDEX1_HM, Index);
                    inportb(INDEX1_HM, out bData);
                }
                
                if (bData == Index)
                    break;

                if (retry_i == 0xFF)
                {
                    outportb(Channel == CH0 ? PAGE0_HM : PAGE1_HM, 0xFF);
                    return false;
                }
                retry_i++;
            }

            // Data is written only after both selections were confirmed; there is no read-back of
            // the data itself.
            if (Channel == CH0)
            {
                outportb(DATA0_HM, Data);
            }
            else
            {
                outportb(DATA1_HM, Data);
            }

            // The page is released after the data write, or when the index select fails.
            if (Channel == CH0)
            {
                outportb(PAGE0_HM, 0xFF);
            }
            else
            {
                outportb(PAGE1_HM, 0xFF);
            }

            // True means Page and Index were confirmed and Data was written; the page has already
            // been released.
            return true;
        }
        #endregion
        #region Ini file Function

        //-------------------------------------------------------------------------
        public static void IniWriteValue(string Section, string Key, string Value)
        {
            // Writes a string into an INI file
            Win32.WritePrivateProfileString(Section, Key, Value, IniPath);
        }

        //-------------------------------------------------------------------------
        public static string IniReadValue(string Section, string Key)
        {
            // Reads a string from an INI file
            StringBuilder temp = new StringBuilder(255);

            // A missing section or key yields the default empty string. The 255-character buffer
            // holds at most 254 characters plus the terminator, so longer values come back cut
            // short. IniPath must be set first, since it names the file read.
            Win32.GetPrivateProfileString(Section, Key, "", temp, 255, IniPath);

            // The result is whatever GetPrivateProfileString copied into temp, or an empty string.
            return temp.ToString();
        }
        #endregion
        #region Log Function

        /// <summary>
        /// One log4net logger named "MideroHwAccCtrl" serves all three helpers below. Which levels
        /// are written depends on the log4net configuration, which this class does not set up.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("MideroHwAccCtrl");
        private static string installPath = string.Empty;

        //-------------------------------------------------------------------------
        public static void LogInfo(string LogStr)
        {
            // Used for driver load and unload messages and for the chip ID CheckSIO reads.
            Log.Info(LogStr);
        }

        //-------------------------------------------------------------------------
        public static void LogError(string LogStr)
        {
            // Calls Log.Error; no method in this class logs through this helper.
            Log.Error(LogStr);
        }

        //-------------------------------------------------------------------------
        public static void LogDebug(string LogStr)
        {
            // Debug level carries the CheckSIO probe messages and the per-call GPIO data trace.
            Log.Debug(LogStr);
        }
        #endregion
    }
}
