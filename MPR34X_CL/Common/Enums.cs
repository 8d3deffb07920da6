/*
 * Gathers the library's shared enumerations inside one class, so callers name them as
 * Enums.LogType, Enums.ReturnCodes and so on. The device logger contract keys its status and
 * result dictionaries by LogType and returns ReturnCodes from its connection calls. Most of these
 * enums number their members implicitly from zero, so the first member is also the default value.
 */
using System;

namespace MPR34X_CL.Common
{
    public class Enums
    {
        /// <summary>
        /// Values are given explicitly as 0 to 4, so reordering the members keeps their numeric
        /// values; casting an integer outside 0..4 still succeeds but matches no named member.
        /// </summary>
        public enum NetworkType
        {
            nt_3P4W = 0,
            nt_3P3W = 1,
            nt_ARON = 2,
            nt_3P4W_Balanced = 3,
            nt_3P3W_Balanced = 4
        };
        /// <summary>
        /// Implicit numbering makes sf_50Hz equal 0 and sf_60Hz equal 1, so an uninitialized field
        /// reads as sf_50Hz.
        /// </summary>
        public enum SystemFrequency
        {
            sf_50Hz,
            sf_60Hz
        }
        
        public enum VoltageTransformerPresent
        {
            vtp_None,
            vtp_Present
        }
        public enum CurrentTransformerSecondary
        {
            cts_1A,
            cts_5A
        }
        /// <summary>
        /// Successful is 0, so a ReturnCodes variable left at its default reads as Successful.
        /// </summary>
        public enum ReturnCodes
        {
            Successful,
            Failed,
            Exception,
            ConnectionRefused
        }
        /// <summary>
        /// Used as the dictionary key for LogStatuses and Results in IDeviceLogger; DefaultChart is
        /// 7.
        /// </summary>
        public enum LogType
        {
            VoltageRecord,
            PowerRecord,
            CurrentRecord,
            THDRecord,
            ProfileRecord,
            EventRecord,
            TemperatureRecord,
            DefaultChart
        }
        /// <summary>
        /// Numbering starts at 1, so default(EventGroupType) is 0 and matches none of the four
        /// named members.
        /// </summary>
        public enum EventGroupType
        {
            StartOutEndOutA = 1,
            StartOutEndInB = 2,
            StartInEndOutC = 3,
            StartInEndInD = 4,
        }
        public enum EventType
        {
            POR,
            Interrupt,
            SInterrupt,
            TInterrupt,
            Sag,
            Swell,
            Alarm,
            Time,
            Setup,
            Reset,
            Undefined
        }
        /// <summary>
        /// None is 0 here and in EventLow, so either field left at its default reads as None.
        /// </summary>
        public enum EventHigh
        {
            None,
            SagHighValue,
            AlarmHighTreshold
        }
        public enum EventLow
        {
            None,
            SwellLowValue,
            AlarmLowTreshold
        }
        public enum EventSource
        {
            None,
            Phase,
            HLSourcePhase,
            User,
            Communication,
            POR,
            Undefined
        }
        /// <summary>
        /// The 41 members run from 0 to 40; EventParameter_None is 29, not 0, so a default
        /// EventParameter reads as EventParameter_VLN.
        /// </summary>
        public enum EventParameter
        {
            EventParameter_VLN,
            EventParameter_VLL,
            EventParameter_IL,
            EventParameter_In,
            EventParameter_IDemand,
            EventParameter_InDemand,
            EventParameter_P,
            EventParameter_Q,
            EventParameter_S,
            EventParameter_SumP,
            EventParameter_SumQ,
            EventParameter_SumS,
            EventParameter_PDemand,
            EventParameter_SDemand,
            EventParameter_SumPDemand,
            EventParameter_SumSDemand,
            EventParameter_CosPhi,
            EventParameter_SumCosPhi,
            EventParameter_Frekans,
            EventParameter_VLN4,
            EventParameter_IL4,
            EventParameter_THDV,
            EventParameter_THDU,
            EventParameter_THDI,
            EventParameter_SaatSay,
            EventParameter_Giris1,
            EventParameter_Giris2,
            EventParameter_Giris3,
            EventParameter_Giris4,
            EventParameter_None,
            EventParameter_Alarm,
            EventParameter_Reset,
            EventParameter_MMaxR,
            EventParameter_MMinR,
            EventParameter_MDemandR,
            EventParameter_MMaxDemandR,
            EventParameter_MEnergyR,
            EventParameter_MGeneratorR,
            EventParameter_MTariffR,
            EventParameter_MPulseR,
            EventParameter_MHourR
        }
    }
}
