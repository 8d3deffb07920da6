/*
 * Declares the numeric codes the program shares, as enums nested in one class, so callers reach
 * them as Enums.Name.Member. Members without an explicit value count up from 0 in declared order,
 * so reordering or inserting a member changes the integers behind every member after it. A few
 * enums set explicit values, start below zero or leave gaps, and those are noted where they occur.
 */
using System;
using System.Linq;

namespace GALTETOR.Common
{
    /// <summary>
    /// The class has no fields or methods of its own; it only groups the nested enum types.
    /// </summary>
    public class Enums
    {
        /// <summary>
        /// High is 0, Low is 1, InWindow is 2 and OutWindow is 3, the same integers EventParameter2
        /// gives these names, so an int cast between the two enums keeps the name.
        /// </summary>
        public enum AlarmOperant
        {
            High, Low, InWindow, OutWindow
        }

        public enum CalculationMethod
        {
            Arithmetic, Vectored
        }

        public enum DisplayBacklight
        {
            Open, Closed, Automatic
        }

        public enum CurrentTransformerSecondary
        {
            /// <summary>
            /// cts_1A is 0 and cts_5A is 1; the prefixed enums below follow the same pattern, for
            /// example vtp_None is 0, nt_3P4W_Balanced is 3 and sf_60Hz is 1.
            /// </summary>
            cts_1A, cts_5A                 
        }

        public enum VoltageTransformerPresent
        {
            vtp_None, vtp_Present
        }

        public enum NetworkType
        {
            nt_3P4W, nt_3P3W, nt_ARON, nt_3P4W_Balanced, nt_3P3W_Balanced
        };

        public enum SystemFrequency
        {
            sf_50Hz, sf_60Hz
        }

        public enum ReturnCodes
        {
            Successful,//0
            Failed,//1
            Exception,//2
            ConnectionRefused,//3
        }

        public enum MenuLanguage
        {
            /// <summary>
            /// Turkish is 0 and Spanish is 4, so this order is also the integer order.
            /// </summary>
            Turkish, English, German, French, Spanish
        }

        public enum AlarmStatus
        {
            Disable,//0
            Enable//1
        }
        /// <summary>
        /// Ten members valued 0 to 9, from VoltageRecord at 0 to DefaultChart at 9.
        /// </summary>
        public enum LogType
        {
            VoltageRecord, PowerRecord, PowerMinRecord,
            PowerAvgRecord, PowerMaxRecord, CurrentRecord,
            THDRecord, ProfileRecord, EventRecord, DefaultChart
        }
        /// <summary>
        /// Numbering starts at 1, so default(EventGroupType), which is 0, matches none of the four
        /// named members and prints as 0.
        /// </summary>
        public enum EventGroupType
        {
            // StartOut-EndOut or Start-End
            // alarm started and alarm cleared
            // taken from alarm list
            StartOutEndOutA = 1,
            // Start-EndIn
            // alarm not cleared, alarm still waiting in an alarm list
            // taken from alarm list
            StartOutEndInB = 2,
            // StartIn-EndOut
            // no alarm start record found, taken directly from eventlog memory as a new alarm
            // taken from eventlog memory because alarm lost or not found
            StartInEndOutC = 3,
            // StartIn-EndIn
            // no alarm start record found, taken directly from eventlog memory as a new alarm. alarm not cleared.
            // taken from eventlog memory because alarm lost or not found
            StartInEndInD = 4
        }
        /// <summary>
        /// These integers do not line up with EventParameter1, which inserts VE after VLL: IL is 2
        /// here but 3 there, and THDI is 23 here but 28 there. A plain int cast between the two
        /// therefore changes the name; map by name instead.
        /// </summary>
        public enum AlarmParameter
        {
            VLN, VLL, IL, In, IDemand, InDemand, P, Q, S, SumP, SumQ, SumS, PDemand,
            SDemand, SumPDemand, SumSDemand, CosPhi, SumCosPhi, Frequency, VLN4,
            IL4, THDV, THDU, THDI
        }

        public enum EventLogType
        {
            /// <summary>
            /// Null is 0 here, so it is also the default value of an unset EventLogType.
            /// </summary>
            Null,
            AlarmStart,
            AlarmEnd,
            EventLog
        }
        public enum EventParameter1
        {
            /// <summary>
            /// Null is set to -1, which makes VLN 0 and THDI 28; an unset field of this type
            /// therefore reads as VLN, not Null.
            /// </summary>
            Null=-1,
            VLN,
            VLL,
            VE,
            IL,
            IL2,
            In,
            ILDemand,
            INDemand,
            P,
            Q,
            S,
            SUMP,
            SUMQ,
            SUMS,
            P2,
            Q2,
            S2,
            SUMP2,
            SUMQ2,
            SUMS2,
            PDemand,
            QDemand,
            SDemand,
            COSPhi,
            SumCOSPhi,
            frequency,
            THDV,
            THDU,
            THDI
        }
        public enum EventParameter2
        {
            Null=-1,
            /// <summary>
            /// The explicit 0 matches what High would get anyway once Null takes -1, so Low,
            /// InWindow and OutWindow become 1, 2 and 3.
            /// </summary>
            High = 0,
            Low,
            InWindow,
            OutWindow
        }
        public enum EventSource
        {
            /// <summary>
            /// NULLSOURCE is 0 and the L members run 1 to 7, so a combined name equals the bitwise
            /// OR of its parts: L1 is 1, L2 is 2 and L1L2 is 3; L3 is 4 and L1L2L3 is 7.
            /// </summary>
            NULLSOURCE,
            L1,
            L2,
            L1L2,
            L3,
            L1L3,
            L2L3,
            L1L2L3,
            /// <summary>
            /// NULL2SOURCE is 8 and the U members run 9 to 15, so each is 8 plus the same three-bit
            /// pattern: U12 is 9, U23 is 10, U12U23 is 11, U31 is 12 and U12U23U31 is 15.
            /// </summary>
            NULL2SOURCE,
            U12,
            U23,
            U12U23,
            U31,
            U12U31,
            U23U31,
            U12U23U31,
            /// <summary>
            /// From here the values are explicit and leave gaps: 16, 18, 20 and 22 have no name,
            /// and 24 to 28 are consecutive.
            /// </summary>
            L4 = 17,
            LN = 19,
            SUMSOURCE = 21,
            NULL3SOURCE = 23,
            USERSOURCE = 24,
            MODBUSSOURCE=25,
            WEBSOURCE=26,
            TCPIPSOURCE=27,
            USBSOURCE=28

        }
        public enum EventType
        {
            /// <summary>
            /// Null is -1, so NULLALARM is 0 and each following alarm counts up from there; an
            /// unset EventType reads as NULLALARM, not Null.
            /// </summary>
            Null = -1,
            NULLALARM,
            L1VOLTAGELOSSALARM,
            L2VOLTAGELOSSALARM,
            L3VOLTAGELOSSALARM,
            LNVOLTAGELOSSALARM,
            WRONGPHASEANGLEALARM,
            WRONGPHASESEQALARM,
            L1CURRENTCONNECTIONLOSSALARM,
            L2CURRENTCONNECTIONLOSSALARM,
            L3CURRENTCONNECTIONLOSSALARM,
            L1COMPCURRENTCONNECTIONLOSSALARM,
            L2COMPCURRENTCONNECTIONLOSSALARM,
            L3COMPCURRENTCONNECTIONLOSSALARM,
            OVERVOLTAGEALARM,
            UNDERVOLTAGEALARM,
            OVERCURRENTALARM,
            UNDERCURRENTALARM,
            OVERTHDVALARM,
            OVERTHDIALARM,
            TEMPERATUREALARM,
            L1_WRONGSTEPORDERALARM,
            L2_WRONGSTEPORDERALARM,
            L3_WRONGSTEPORDERALARM,
            /// <summary>
            /// ALARMNULL24ALARM is 23, which places USERALARM1ALARM through USERALARM8ALARM at 24
            /// to 31.
            /// </summary>
            ALARMNULL24ALARM,
            USERALARM1ALARM,
            USERALARM2ALARM,
            USERALARM3ALARM,
            USERALARM4ALARM,
            USERALARM5ALARM,
            USERALARM6ALARM,
            USERALARM7ALARM,
            USERALARM8ALARM,
            CAPRATEALARM,
            INDRATEALARM,
            OVERCOMPALARM,
            UNDERCOMPALARM,
            INSCAPSTEPSALARM,
            INSINDSTEPSALARM,
            INSMONOSTEPSALARM,
            WRONGSTEPORDERALARM,
            SVCCONNECTIONERRORALARM,
            SVCTHERMOSTATERRORALARM,
            /// <summary>
            /// These placeholders are named in descending order while their values rise:
            /// ALARMNULL22ALARM is 42 and ALARMNULL1ALARM is 63.
            /// </summary>
            ALARMNULL22ALARM,
            ALARMNULL21ALARM,
            ALARMNULL20ALARM,
            ALARMNULL19ALARM,
            ALARMNULL18ALARM,
            ALARMNULL17ALARM,
            ALARMNULL16ALARM,
            ALARMNULL15ALARM,
            ALARMNULL14ALARM,
            ALARMNULL13ALARM,
            ALARMNULL12ALARM,
            ALARMNULL11ALARM,
            ALARMNULL10ALARM,
            ALARMNULL9ALARM,
            ALARMNULL8ALARM,
            ALARMNULL7ALARM,
            ALARMNULL6ALARM,
            ALARMNULL5ALARM,
            ALARMNULL4ALARM,
            ALARMNULL3ALARM,
            ALARMNULL2ALARM,
            ALARMNULL1ALARM,
            /// <summary>
            /// Five blocks of 32 follow, starting at 64 for STEPFUSE, 96 for STEPVALUELOSS, 128 for
            /// SWITCHLIFE, 160 for STEPTEMP and 192 for SWITCHWELDING. Within a block, member n is
            /// the block start plus n minus 1, so STEPTEMP5ALARM is 164 and SWITCHWELDING32ALARM is
            /// 223.
            /// </summary>
            STEPFUSE1ALARM,
            STEPFUSE2ALARM,
            STEPFUSE3ALARM,
            STEPFUSE4ALARM,
            STEPFUSE5ALARM,
            STEPFUSE6ALARM,
            STEPFUSE7ALARM,
            STEPFUSE8ALARM,
            STEPFUSE9ALARM,
            STEPFUSE10ALARM,
            STEPFUSE11ALARM,
            STEPFUSE12ALARM,
            STEPFUSE13ALARM,
            STEPFUSE14ALARM,
            STEPFUSE15ALARM,
            STEPFUSE16ALARM,
            STEPFUSE17ALARM,
            STEPFUSE18ALARM,
            STEPFUSE19ALARM,
            STEPFUSE20ALARM,
            STEPFUSE21ALARM,
            STEPFUSE22ALARM,
            STEPFUSE23ALARM,
            STEPFUSE24ALARM,
            STEPFUSE25ALARM,
            STEPFUSE26ALARM,
            STEPFUSE27ALARM,
            STEPFUSE28ALARM,
            STEPFUSE29ALARM,
            STEPFUSE30ALARM,
            STEPFUSE31ALARM,
            STEPFUSE32ALARM,
            STEPVALUELOSS1ALARM,
            STEPVALUELOSS2ALARM,
            STEPVALUELOSS3ALARM,
            STEPVALUELOSS4ALARM,
            STEPVALUELOSS5ALARM,
            STEPVALUELOSS6ALARM,
            STEPVALUELOSS7ALARM,
            STEPVALUELOSS8ALARM,
            STEPVALUELOSS9ALARM,
            STEPVALUELOSS10ALARM,
            STEPVALUELOSS11ALARM,
            STEPVALUELOSS12ALARM,
            STEPVALUELOSS13ALARM,
            STEPVALUELOSS14ALARM,
            STEPVALUELOSS15ALARM,
            STEPVALUELOSS16ALARM,
            STEPVALUELOSS17ALARM,
            STEPVALUELOSS18ALARM,
            STEPVALUELOSS19ALARM,
            STEPVALUELOSS20ALARM,
            STEPVALUELOSS21ALARM,
            STEPVALUELOSS22ALARM,
            STEPVALUELOSS23ALARM,
            STEPVALUELOSS24ALARM,
            STEPVALUELOSS25ALARM,
            STEPVALUELOSS26ALARM,
            STEPVALUELOSS27ALARM,
            STEPVALUELOSS28ALARM,
            STEPVALUELOSS29ALARM,
            STEPVALUELOSS30ALARM,
            STEPVALUELOSS31ALARM,
            STEPVALUELOSS32ALARM,
            SWITCHLIFE1ALARM,
            SWITCHLIFE2ALARM,
            SWITCHLIFE3ALARM,
            SWITCHLIFE4ALARM,
            SWITCHLIFE5ALARM,
            SWITCHLIFE6ALARM,
            SWITCHLIFE7ALARM,
            SWITCHLIFE8ALARM,
            SWITCHLIFE9ALARM,
            SWITCHLIFE10ALARM,
            SWITCHLIFE11ALARM,
            SWITCHLIFE12ALARM,
            SWITCHLIFE13ALARM,
            SWITCHLIFE14ALARM,
            SWITCHLIFE15ALARM,
            SWITCHLIFE16ALARM,
            SWITCHLIFE17ALARM,
            SWITCHLIFE18ALARM,
            SWITCHLIFE19ALARM,
            SWITCHLIFE20ALARM,
            SWITCHLIFE21ALARM,
            SWITCHLIFE22ALARM,
            SWITCHLIFE23ALARM,
            SWITCHLIFE24ALARM,
            SWITCHLIFE25ALARM,
            SWITCHLIFE26ALARM,
            SWITCHLIFE27ALARM,
            SWITCHLIFE28ALARM,
            SWITCHLIFE29ALARM,
            SWITCHLIFE30ALARM,
            SWITCHLIFE31ALARM,
            SWITCHLIFE32ALARM,
            STEPTEMP1ALARM,
            STEPTEMP2ALARM,
            STEPTEMP3ALARM,
            STEPTEMP4ALARM,
            STEPTEMP5ALARM,
            STEPTEMP6ALARM,
            STEPTEMP7ALARM,
            STEPTEMP8ALARM,
            STEPTEMP9ALARM,
            STEPTEMP10ALARM,
            STEPTEMP11ALARM,
            STEPTEMP12ALARM,
            STEPTEMP13ALARM,
            STEPTEMP14ALARM,
            STEPTEMP15ALARM,
            STEPTEMP16ALARM,
            STEPTEMP17ALARM,
            STEPTEMP18ALARM,
            STEPTEMP19ALARM,
            STEPTEMP20ALARM,
            STEPTEMP21ALARM,
            STEPTEMP22ALARM,
            STEPTEMP23ALARM,
            STEPTEMP24ALARM,
            STEPTEMP25ALARM,
            STEPTEMP26ALARM,
            STEPTEMP27ALARM,
            STEPTEMP28ALARM,
            STEPTEMP29ALARM,
            STEPTEMP30ALARM,
            STEPTEMP31ALARM,
            STEPTEMP32ALARM,
            SWITCHWELDING1ALARM,
            SWITCHWELDING2ALARM,
            SWITCHWELDING3ALARM,
            SWITCHWELDING4ALARM,
            SWITCHWELDING5ALARM,
            SWITCHWELDING6ALARM,
            SWITCHWELDING7ALARM,
            SWITCHWELDING8ALARM,
            SWITCHWELDING9ALARM,
            SWITCHWELDING10ALARM,
            SWITCHWELDING11ALARM,
            SWITCHWELDING12ALARM,
            SWITCHWELDING13ALARM,
            SWITCHWELDING14ALARM,
            SWITCHWELDING15ALARM,
            SWITCHWELDING16ALARM,
            SWITCHWELDING17ALARM,
            SWITCHWELDING18ALARM,
            SWITCHWELDING19ALARM,
            SWITCHWELDING20ALARM,
            SWITCHWELDING21ALARM,
            SWITCHWELDING22ALARM,
            SWITCHWELDING23ALARM,
            SWITCHWELDING24ALARM,
            SWITCHWELDING25ALARM,
            SWITCHWELDING26ALARM,
            SWITCHWELDING27ALARM,
            SWITCHWELDING28ALARM,
            SWITCHWELDING29ALARM,
            SWITCHWELDING30ALARM,
            SWITCHWELDING31ALARM,
            SWITCHWELDING32ALARM,
            /// <summary>
            /// The explicit 1000 leaves 224 to 999 unnamed and makes the system log codes run 1000
            /// to 1018. Because these values are explicit, inserting an alarm member above does not
            /// move them; it only shifts the implicit alarm values that come after the insertion
            /// point.
            /// </summary>
            NULLSYSTEMLOG = 1000,
            PORESETSYSTEMLOG = 1001,
            RESETSYSTEMLOG = 1002,
            CLOCKRESETSYSTEMLOG = 1003,
            BATTERYFINISHSYSTEMLOG = 1004,
            SETUPCHANGESYSTEMLOG = 1005,
            AUTOCONNECTIONSYSTEMLOG = 1006,
            AUTOSTEPSSYSTEMLOG = 1007,
            AUTOSVCSYSTEMLOG = 1008,
            CLOCKCHANGESYSTEMLOG = 1009,
            MANUELMODESYSTEMLOG = 1010,
            FIRMWAREUPDATESYSTEMLOG = 1011,
            FACTORYRESETSYSTEMLOG = 1012,
            MEMORYINDEXERRORSYSTEMLOG = 1013,
            MEMORYCRCERRORSYSTEMLOG = 1014,
            MEASURNMENTERRORSYSTEMLOG = 1015,
            GPRSERRORSYSTEMLOG = 1016,
            ETHERNETERRORSYSTEMLOG = 1017,
            MYENTESERRORSYSTEMLOG = 1018
        }
    }
}
