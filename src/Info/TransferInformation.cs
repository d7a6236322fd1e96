using System;
using System.Collections.Generic;
using System.Threading;

namespace QualaTor.Info
{
    /// <summary>
    /// a clas that keepes how many datas transfered []
    /// </summary>
    public class TransferInformation : ISyncInfoHandle
    {
        public string _fileId;
        public long _totalSize;
        public long _transfered;
        public bool _isDownload;

        public TransferInformation(string fileId, long totalSize, long transfered, bool isDownload)
        {
            this._fileId = fileId;
            this._totalSize = totalSize;
            this._transfered = transfered;
            this._isDownload = isDownload;

            // Every instance registers the formatter singleton. RegisterHandle ignores duplicates,
            // so it is added only once however many instances are built.
            SyncHandleHelper.RegisterHandle(this.GetType(), TransferInformationFormatter.Instance());
        }

        #region ISyncInfo 成员

        /// <summary>
        /// 处理传输信息
        /// </summary>
        /// <param name="o"></param>
        public void Handle(object o)
        {
            SyncHandleHelper.Handle(this, this);
        }

        #endregion
    }

    /// <summary>
    /// Transfer information's formatter
    /// </summary>
    public class TransferInformationFormatter : ISyncInfoHandle
    {
        protected TransferInformationFormatter()
        {
            // Resets the static timer to fire at once and then every _presentPeriod seconds.
            // Before this it is first due after one period.
            timer.Change(TimeSpan.Zero, TimeSpan.FromSeconds(_presentPeriod));
        }

        const int _presentPeriod = 5;

        static Dictionary<string, TransferInformation> dict = new Dictionary<string, TransferInformation>();

        static Timer timer = new Timer(Show, null, TimeSpan.FromSeconds(_presentPeriod), TimeSpan.FromSeconds(_presentPeriod));
        static long _periodTransfered = 0;
        static long _totalTransfered = 0;
        static long _totalSize = 0;

        static TransferInformationFormatter _instance = null;
        public static TransferInformationFormatter Instance()
        {
            if (null == _instance)
            {
                _instance = new TransferInformationFormatter();
            }

            return _instance;
        }

        #region ISyncInfo 成员

        /// <summary>
        /// 处理传输信息
        /// </summary>
        /// <param name="o"></param>
        public void Handle(object o)
        {
            // The reports arrive on the workers' threads and Show runs on the timer's: the counters
            // and the dictionary are taken under one lock.
            lock (dict) { AddInfo(o as TransferInformation); }
        }

        void AddInfo(TransferInformation info)
        {
            if (null == info)
            {
                return;
            }

            if (!dict.ContainsKey(info._fileId))
            {
                // On the first report for a file id, its total size is added once to the overall
                // total, and the stored entry starts at zero transferred. Building this entry
                // registers the formatter again; that is a no-op, so the handler list being walked
                // is not changed.
                dict.Add(info._fileId, new TransferInformation(info._fileId, 0, 0, info._isDownload));
                _totalSize += info._totalSize;
            }

            // _transfered is treated as the increment for this report. It is added to the period,
            // per-file and overall counters.
            _periodTransfered += info._transfered;
            dict[info._fileId]._transfered += info._transfered;
            _totalTransfered += info._transfered;

            // A file is done once the bytes accumulated for it reach its size, whatever the
            // chunking; the overall transferred then holds all of its bytes.
            if (info._totalSize <= dict[info._fileId]._transfered)
            {
                dict.Remove(info._fileId);
            }
        }

        static void Show(object o)
        {
            SyncInformation si;
            lock (dict)
            {
                // Quiet periods publish nothing.
                if (0 == _periodTransfered)
                {
                    return;
                }

                // The rate is bytes in this period divided by the period length. For example, 10485760
                // bytes in 5 seconds gives 2097152 byte/s, shown as "2.00M".
                si = new SyncInformation(string.Format("totalTransfer:{0}byte,transfered:{1}byte,totalSize:{2}byte,rate:{3}byte/s", Transfer(_totalTransfered), Transfer(_periodTransfered), Transfer(_totalSize), Transfer(_periodTransfered / _presentPeriod)), EventID.Display);

                // Reset as the line is made, so each period's bytes are shown once and none added
                // meanwhile are lost.
                _periodTransfered = 0;
            }

            // Published outside the lock: the handlers' dispatch takes its own lock, under which
            // the reports come in.
            si.Handle(null);
        }

        /// <summary>
        /// The thresholds are strict, so 1024 prints as "1024" and 1536 as "1.50K". "F" gives two
        /// decimals using the current culture's separator.
        /// </summary>
        static string Transfer(long input)
        {
            long K = 1024, M = 1048576, G = 1073741824;

            if (input > G)
            {
                return string.Format("{0:F}G", input / (double)G);
            }
            else if (input > M)
            {
                return string.Format("{0:F}M", input / (double)M);
            }
            else if (input > K)
            {
                return string.Format("{0:F}K", input / (double)K);
            }

            return string.Format("{0}", input);
        }

        #endregion
    }
}
