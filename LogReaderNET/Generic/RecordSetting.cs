using System;

namespace LogReaderNET.Generic
{
    /// <summary>
    /// 说明:日志记录选项
    /// </summary>
    public class RecordSetting : IDisposable
    {
        private bool _isDisposed;

        #region 属性

        /// <summary>
        /// 记录日志的类型
        /// </summary>
        public Enums.LogType LogType { get; set; }

        /// <summary>
        /// 该种日志是否被启用
        /// </summary>
        public bool IsEnable { get; set; }

        /// <summary>
        /// 记录该种日志的时间段长度
        /// </summary>
        public TimeSpan RecordTime { get; set; }

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="isEnable"></param>
        /// <param name="recordTime"></param>
        public RecordSetting(Enums.LogType logType, bool isEnable, TimeSpan recordTime)
        {
            LogType = logType;
            IsEnable = isEnable;
            RecordTime = recordTime;
        }

        #endregion

        /// <summary>
        /// 重载
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // RecordTime is written as total minutes, fractions included, so 1 h 30 min prints as
            // 90 and 45 s as 0.75.
            return "LogType: " + LogType + "\t IsEnable: " + IsEnable + "\t RecordTime: " + RecordTime.TotalMinutes;
        }

        /// <summary>
        /// 检查是否已释放
        /// </summary>
        internal void Free()
        {
            // Despite its name this releases nothing; it only throws once Dispose has run. The
            // properties stay readable and writable after disposal, so this check is the only
            // guard against later use.
            if (_isDisposed)
            {
                throw new ObjectDisposedException("RecordSetting");
            }
        }

        #region 释放资源

        /// <summary>
        /// 释放计算机资源(实现IDisposable接口的Dispose 方法)
        /// </summary>
        /// <remarks></remarks>
        public void Dispose()
        {
            // Suppressing finalization afterwards keeps the finalizer from running Dispose(false)
            // again.
            Dispose(true);
            //必须为true
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 解除的内存
        /// </summary>
        ~RecordSetting()
        {
            Dispose(false);
        }

        /// <summary>
        /// 非密封类修饰用virtual,密封类修饰用override
        /// </summary>
        /// <param name="disposedStatus"></param>
        protected virtual void Dispose(bool disposedStatus)
        {
            // Setting the flag is all disposal does, so repeated Dispose calls change nothing.
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }

        #endregion
    }
}
