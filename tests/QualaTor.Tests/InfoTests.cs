using System;
using System.Collections.Generic;
using Xunit;

using QualaTor.Info;

namespace QualaTor.Tests
{
    /// <summary>
    /// Job 9: the information channel.
    /// </summary>
    public class InfoTests
    {
        /// <summary>
        /// Keeps every object that it is handed.
        /// </summary>
        class Recorder : ISyncInfoHandle, ISyncCoreInfoFormatter, ISyncCoreInfoPresenter
        {
            public List<object> m_seen = new List<object>();
            Type m_infoType;
            bool m_bOnce;

            public Recorder() { }

            public Recorder(Type infoType, bool bOnce)
            {
                m_infoType = infoType;
                m_bOnce = bOnce;
            }

            public void Handle(object data) { lock (m_seen) { m_seen.Add(data); } }
            public void FormatInfo(ISyncCoreInfoPresenter presenter, object info) { ((Recorder)presenter).Handle(info); Handle(info); }
            public Type InfoType { get { return m_infoType; } }
            public bool DisplayOnlyOnce { get { return m_bOnce; } }
            public void SendSyncCoreInfo(object info) { }
            public void DisplayNote(string note, EventID nt) { }
            public void UpdateText(string text) { }
        }

        class BaseInfo { }
        class ExactInfo : BaseInfo { }
        class OtherInfo : BaseInfo { }

        [Fact]
        public void HandlersAreFoundByExactTypeThenByBaseType()
        {
            Recorder exact = new Recorder();
            Recorder byBase = new Recorder();
            SyncHandleHelper.RegisterHandle(typeof(ExactInfo), exact);
            SyncHandleHelper.RegisterHandle(typeof(BaseInfo), new List<ISyncInfoHandle> { byBase, byBase });

            SyncHandleHelper.Handle(new ExactInfo(), "one");
            SyncHandleHelper.Handle(new OtherInfo(), "two");
            SyncHandleHelper.Handle("no handler", "three");

            Assert.Equal(new object[] { "one" }, exact.m_seen);
            Assert.Equal(new object[] { "two" }, byBase.m_seen);
        }

        [Fact]
        public void SyncInformationReachesItsHandlers()
        {
            Recorder rec = new Recorder();
            SyncHandleHelper.RegisterHandle(typeof(SyncInformation), rec);
            string text = Guid.NewGuid().ToString();

            new SyncInformation(text, EventID.PopUpWarn, EventID.Display).Handle(null);

            SyncInformation si = (SyncInformation)rec.m_seen.Find(o => ((SyncInformation)o).Text == text);
            Assert.Equal(new List<EventID> { EventID.PopUpWarn, EventID.Display }, si.EventList);
        }

        [Fact]
        public void PresentHelperFormatsReplacesRemovesAndRunsOneShotOnce()
        {
            Recorder presenter = new Recorder();
            SyncCoreInfoPresentHelper helper = new SyncCoreInfoPresentHelper(presenter);
            Recorder first = new Recorder(typeof(string), false);
            Recorder second = new Recorder(typeof(string), false);
            Recorder once = new Recorder(typeof(int), true);

            helper.RegisteFormatter(first);
            helper.HandleSyncCoreInfo("a");
            helper.RegisteFormatter(second);
            helper.HandleSyncCoreInfo("b");
            Assert.Same(second, helper.GetFormatter(typeof(string)));
            helper.RemoveFormatter(typeof(string));
            helper.HandleSyncCoreInfo("c");
            helper.RegisteFormatter(once);
            helper.HandleSyncCoreInfo(1);
            helper.HandleSyncCoreInfo(2);

            Assert.Equal(new object[] { "a" }, first.m_seen);
            Assert.Equal(new object[] { "b" }, second.m_seen);
            Assert.Equal(new object[] { 1 }, once.m_seen);
            Assert.Equal(new object[] { "a", "b", 1 }, presenter.m_seen);
            Assert.Null(helper.GetFormatter(typeof(int)));
        }
    }
}
