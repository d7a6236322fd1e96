/*
 * Tests the information channel in two layers. SyncHandleHelper is a static registry that hands
 * data to handlers by exact type, falling back to base type. SyncCoreInfoPresentHelper chooses one
 * formatter per info type, which passes the info on to the presenter. Recorder collects what each
 * handler saw, so each test asserts on those lists.
 */
using System;
using System.Collections.Generic;
using Xunit;

using QualaTor.Info;

namespace QualaTor.Tests
{
    /// <summary>
    /// The information channel.
    /// </summary>
    public class InfoTests
    {
        /// <summary>
        /// A formatter that hands what it formats on to its presenter.
        /// </summary>
        class FormatRecorder : Recorder, ISyncCoreInfoFormatter, ISyncCoreInfoPresenter
        {
            /// <summary>
            /// The type this formatter claims through InfoType; the helper chooses formatters by
            /// it.
            /// </summary>
            Type m_infoType;
            bool m_bOnce;

            public FormatRecorder(Type infoType, bool bOnce)
            {
                m_infoType = infoType;
                m_bOnce = bOnce;
            }

            /// <summary>
            /// Passes the info to the presenter first and then records it, so presenter and
            /// formatter each keep a trace.
            /// </summary>
            public void FormatInfo(ISyncCoreInfoPresenter presenter, object info) { presenter.Handle(info); Handle(info); }
            public Type InfoType { get { return m_infoType; } }
            public bool DisplayOnlyOnce { get { return m_bOnce; } }
            /// <summary>
            /// Presenter members that these tests do not need; they do nothing.
            /// </summary>
            public void SendSyncCoreInfo(object info) { }
            public void DisplayNote(string note, EventID nt) { }
            public void UpdateText(string text) { }
        }

        /// <summary>
        /// A small hierarchy to show the fallback from exact type to base type.
        /// </summary>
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
            // Data with no registered handler must pass without error.
            SyncHandleHelper.Handle("no handler", "three");

            // ExactInfo reaches only its exact handler; the base handler does not also see it.
            Assert.Equal(new object[] { "one" }, exact.Seen);
            Assert.Equal(new object[] { "two" }, byBase.Seen);
        }

        [Fact]
        public void SyncInformationReachesItsHandlers()
        {
            Recorder rec = new Recorder();
            SyncHandleHelper.RegisterHandle(typeof(SyncInformation), rec);
            // The registry is static and shared with other tests, so a unique text picks this
            // test's item out of whatever else the recorder saw.
            string text = Guid.NewGuid().ToString();

            // The SyncInformation hands itself to its handlers, which is why rec.Seen can be cast
            // back to it.
            new SyncInformation(text, EventID.PopUpWarn, EventID.Display).Handle(null);

            SyncInformation si = (SyncInformation)Array.Find(rec.Seen, o => ((SyncInformation)o).Text == text);
            // The event list keeps the events in the order given.
            Assert.Equal(new List<EventID> { EventID.PopUpWarn, EventID.Display }, si.EventList);
        }

        [Fact]
        public void PresentHelperFormatsReplacesRemovesAndRunsOneShotOnce()
        {
            FormatRecorder presenter = new FormatRecorder(null, false);
            SyncCoreInfoPresentHelper helper = new SyncCoreInfoPresentHelper(presenter);
            FormatRecorder first = new FormatRecorder(typeof(string), false);
            FormatRecorder second = new FormatRecorder(typeof(string), false);
            FormatRecorder once = new FormatRecorder(typeof(int), true);

            helper.RegisteFormatter(first);
            helper.HandleSyncCoreInfo("a");
            // A second formatter for the same type replaces the first; only second sees "b".
            helper.RegisteFormatter(second);
            helper.HandleSyncCoreInfo("b");
            Assert.Same(second, helper.GetFormatter(typeof(string)));
            helper.RemoveFormatter(typeof(string));
            // With no formatter for string left, "c" reaches neither a formatter nor the
            // presenter.
            helper.HandleSyncCoreInfo("c");
            helper.RegisteFormatter(once);
            helper.HandleSyncCoreInfo(1);
            // A formatter marked DisplayOnlyOnce is dropped after one use: 1 is handled, 2 is not,
            // and GetFormatter(int) is then null.
            helper.HandleSyncCoreInfo(2);

            Assert.Equal(new object[] { "a" }, first.Seen);
            Assert.Equal(new object[] { "b" }, second.Seen);
            Assert.Equal(new object[] { 1 }, once.Seen);
            Assert.Equal(new object[] { "a", "b", 1 }, presenter.Seen);
            Assert.Null(helper.GetFormatter(typeof(int)));
        }
    }
}
