/*
 * exercises the messaging client library end to end, each test instance getting a fresh temporary
 * directory for its store database and log and a random store id. Managers are created through
 * QAManagerFactory from a property table built by Props, opened through Open, and recorded in
 * managers so Dispose closes them even when an assertion fails midway. Tests that need a sync
 * server get a loopback listener from SyncServer, whose port goes into ML_PROTOCOL_PARAMS, and
 * judge delivery by polling the outgoing queue depth with SentWithin. xUnit makes a new instance
 * per test, so no store, id or listener is shared between tests.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using iAnywhere.QAnywhere.StandAloneClient;
using Xunit;

namespace Tests
{
    // the messaging client library through QAManagerFactory, each test on a store file of its own
    public class MessagingTests : IDisposable
    {
        /// <summary>
        /// a new directory named by a GUID under the temp path; the store database, log and ini
        /// files of one test all go here.
        /// </summary>
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        /// <summary>
        /// 's' plus the first 8 hex digits of a GUID, so tests running at the same time don't hold
        /// the same store id, which StoreIdInUseRefusesEverySecondOpen shows is refused while open.
        /// </summary>
        string id = "s" + Guid.NewGuid().ToString("N").Substring(0, 8);
        ArrayList managers = new ArrayList();
        ArrayList servers = new ArrayList();

        /// <summary>
        /// runs after each test; a QAException from one Close is swallowed so the remaining
        /// managers and the listeners are still released. Managers a test already closed itself, as
        /// in OpenCreatesThenReusesTheStore, are closed again here.
        /// </summary>
        public void Dispose()
        {
            foreach (QAManagerBase mgr in managers) {
                try { mgr.Close(); } catch (QAException) { }
            }
            foreach (TcpListener server in servers) {
                server.Stop();
            }
        }

        // the sync server can't be had: a listening port here stands for it being reachable;
        // the ML_PROTOCOL_PARAMS that point at it
        string SyncServer()
        {
            // port 0 lets the system pick a free port, read back from LocalEndpoint after Start;
            // nothing here ever accepts a connection, the listener is only kept so Dispose can
            // stop it.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            servers.Add(server);
            return "host=localhost;port=" + ((IPEndPoint)server.LocalEndpoint).Port;
        }

        // the outgoing queue empties within the time, as a sync through the port sends it
        static bool SentWithin(QAManagerBase mgr, int seconds)
        {
            // polls every 100 ms until the outgoing depth reaches 0 or the deadline passes, then
            // reads the depth once more, so a queue that empties right at the deadline still
            // counts; with 10 seconds the loop sleeps at most about 100 times.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (mgr.GetQueueDepth(QueueDepthFilter.OUTGOING) > 0 && DateTime.Now < end) {
                Thread.Sleep(100);
            }
            return mgr.GetQueueDepth(QueueDepthFilter.OUTGOING) == 0;
        }

        /// <summary>
        /// store id, a store database file and a log file in the test directory, followed by any
        /// extra name/value pairs.
        /// </summary>
        Hashtable Props(params string[] more)
        {
            Hashtable props = new Hashtable();
            props["STORE_ID"] = id;
            props["CONNECT_PARAMS"] = "dbf=" + Path.Combine(dir, "store.udb");
            props["LOG_FILE"] = Path.Combine(dir, "store.log");
            // more is read in pairs, name then value, so an odd count throws
            // IndexOutOfRangeException; a pair naming an existing key, even one of the three
            // defaults, replaces its value.
            for (int i = 0; i < more.Length; i += 2) {
                props[more[i]] = more[i + 1];
            }
            return props;
        }

        /// <summary>
        /// the manager is registered for Dispose before Open, so one whose Open throws is still
        /// closed when the test ends.
        /// </summary>
        QAManager Open(AcknowledgementMode mode, params string[] more)
        {
            QAManager mgr = QAManagerFactory.Instance.CreateQAManager(Props(more));
            managers.Add(mgr);
            mgr.Open(mode);
            return mgr;
        }

        QATextMessage Text(QAManagerBase mgr, string text)
        {
            QATextMessage msg = mgr.CreateTextMessage();
            msg.Text = text;
            return msg;
        }

        /// <summary>
        /// null passes through as null so assertions on an empty queue read directly; a non-text
        /// message makes the cast throw InvalidCastException.
        /// </summary>
        static string TextOf(QAMessage msg)
        {
            return msg == null ? null : ((QATextMessage)msg).Text;
        }

        /// <summary>
        /// counts by moving to the end, leaving the enumerator exhausted.
        /// </summary>
        static int Count(IEnumerator en)
        {
            int n = 0;
            while (en.MoveNext()) {
                n++;
            }
            return n;
        }

        [Fact]
        public void IniFileCreatesTheManager()
        {
            string ini = Path.Combine(dir, "mgr.ini");
            File.WriteAllText(ini, "STORE_ID=" + id + "\nCONNECT_PARAMS=dbf=" + Path.Combine(dir, "store.udb") + "\n");
            QAManager mgr = QAManagerFactory.Instance.CreateQAManager(ini);
            managers.Add(mgr);
            mgr.Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT);
            // the store file existing after Open shows the CONNECT_PARAMS line of the ini file was
            // applied.
            Assert.True(File.Exists(Path.Combine(dir, "store.udb")));

            // the same file rewritten with a section header line and another store id is refused
            // by CreateQAManager itself, before any Open.
            File.WriteAllText(ini, "[section]\nSTORE_ID=x\n");
            QAException e = Assert.ThrowsAny<QAException>(() => QAManagerFactory.Instance.CreateQAManager(ini));
            Assert.Equal(QAException.COMMON_INVALID_PROPERTY, e.ErrorCode);
        }

        [Fact]
        public void BadPropertiesFailOpen()
        {
            // LOG_LEVEL 9 gets past the factory and is only rejected when Open runs.
            QAManager mgr = QAManagerFactory.Instance.CreateQAManager(Props("LOG_LEVEL", "9"));
            Assert.ThrowsAny<QAException>(() => mgr.Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT));

            mgr = QAManagerFactory.Instance.CreateQAManager();
            mgr.SetProperty("CONNECT_PARAMS", "dbf=" + Path.Combine(dir, "store.udb"));
            // only CONNECT_PARAMS is set, so Open fails with COMMON_INIT_ERROR and a message
            // naming the missing STORE_ID.
            QAException e = Assert.ThrowsAny<QAException>(() => mgr.Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT));
            Assert.Equal(QAException.COMMON_INIT_ERROR, e.ErrorCode);
            Assert.Contains("STORE_ID", e.Message);
        }

        [Fact]
        public void OpenCreatesThenReusesTheStore()
        {
            QAManager mgr = Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT);
            // the message put under implicit mode is still in q after Close, when a new manager on
            // the same store file opens in explicit mode.
            mgr.PutMessage("q", Text(mgr, "kept"));
            mgr.Close();
            mgr = Open(AcknowledgementMode.EXPLICIT_ACKNOWLEDGEMENT);
            Assert.Equal("kept", TextOf(mgr.GetMessageNoWait("q")));
            mgr.Close();

            mgr = QAManagerFactory.Instance.CreateQAManager(Props());
            // TRANSACTIONAL is refused as a mode for a plain QAManager; transactional use goes
            // through CreateQATransactionalManager, as in TransactionalCommitAndRollback.
            QAException e = Assert.ThrowsAny<QAException>(() => mgr.Open(AcknowledgementMode.TRANSACTIONAL));
            Assert.Equal(QAException.COMMON_INIT_ERROR, e.ErrorCode);
        }

        [Fact]
        public void StoreIdInUseRefusesEverySecondOpen()
        {
            Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT);
            // while the first manager holds the id open, each of two further managers on the same
            // properties fails Open, so a first refusal doesn't let the next attempt through.
            for (int i = 0; i < 2; i++) {
                QAManager second = QAManagerFactory.Instance.CreateQAManager(Props());
                managers.Add(second);
                QAException e = Assert.ThrowsAny<QAException>(() => second.Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT));
                Assert.Equal(QAException.COMMON_INIT_ERROR, e.ErrorCode);
            }
        }

        [Fact]
        public void SendAndReceiveBodiesAndProperties()
        {
            QAManager mgr = Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT);
            QATextMessage text = Text(mgr, "hello");
            text.SetBooleanProperty("b", true);
            text.SetSbyteProperty("sb", -3);
            text.SetShortProperty("sh", 300);
            text.SetIntProperty("i", 70000);
            text.SetLongProperty("l", 5000000000L);
            text.SetFloatProperty("f", 1.5f);
            text.SetDoubleProperty("d", 2.25);
            text.SetStringProperty("s", "red");
            text.Priority = 7;
            text.ReplyToAddress = "answers";
            mgr.PutMessage("q", text);
            QABinaryMessage bin = mgr.CreateBinaryMessage();
            bin.WriteInt(42);
            bin.WriteString("bytes");
            // sent to this store's own id before the queue name, yet received from plain q below,
            // so id\q and q name one local queue.
            mgr.PutMessage(id + "\\q", bin);

            QATextMessage got = (QATextMessage)mgr.GetMessageNoWait("q");
            Assert.Equal("hello", got.Text);
            Assert.True(got.GetBooleanProperty("b"));
            Assert.Equal(-3, got.GetSbyteProperty("sb"));
            Assert.Equal(300, got.GetShortProperty("sh"));
            Assert.Equal(70000, got.GetIntProperty("i"));
            Assert.Equal(5000000000L, got.GetLongProperty("l"));
            Assert.Equal(1.5f, got.GetFloatProperty("f"));
            Assert.Equal(2.25, got.GetDoubleProperty("d"));
            Assert.Equal("red", got.GetStringProperty("s"));
            Assert.Equal(7, got.Priority);
            // a reply-to address given without a store part comes back qualified with this store's
            // id.
            Assert.Equal(id + "\\answers", got.ReplyToAddress);

            // GetMessage waits without a timeout; the binary message is already queued, so it
            // returns at once.
            QABinaryMessage gotBin = (QABinaryMessage)mgr.GetMessage("q");
            Assert.Equal(42, gotBin.ReadInt());
            Assert.Equal("bytes", gotBin.ReadString());
            // q is now empty, so the 100 ms timeout ends in null.
            Assert.Null(mgr.GetMessageTimeout("q", 100));
        }

        [Fact]
        public void BytePropertiesAndLongStrings()
        {
            QAManager mgr = Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT);
            QATextMessage text = Text(mgr, "bytes");
            text.SetByteProperty("u", 200);
            text.SetProperty("g", (byte)201);
            // byte values are held as signed: 200 reads back through GetProperty as sbyte -56 (200
            // - 256) and 201 as int -55, while GetByteProperty after the round trip gives the
            // unsigned 200 and 201 again.
            Assert.Equal(-56, (sbyte)text.GetProperty("u"));
            Assert.Equal(-55, text.GetIntProperty("g"));
            mgr.PutMessage("q", text);
            QAMessage got = mgr.GetMessageNoWait("q");
            Assert.Equal(200, got.GetByteProperty("u"));
            Assert.Equal(201, got.GetByteProperty("g"));

            // the body's strings carry a 16-bit length
            QABinaryMessage bin = mgr.CreateBinaryMessage();
            // 70000 characters exceed 65535, the largest 16-bit length, so the write is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => bin.WriteString(new string('x', 70000)));
        }

        [Fact]
        public void SelectorsAndExpiry()
        {
            QAManager mgr = Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT);
            QATextMessage red = Text(mgr, "red");
            red.SetStringProperty("color", "red");
            red.SetIntProperty("size", 3);
            QATextMessage blue = Text(mgr, "blue");
            blue.SetStringProperty("color", "blue");
            blue.SetIntProperty("size", 5);
            mgr.PutMessage("q", red);
            mgr.PutMessage("q", blue);
            // a 1 ms time to live and the 50 ms sleep make this message expire before any get; the
            // final plain get below finds q empty.
            mgr.PutMessageTimeToLive("q", Text(mgr, "expired"), 1);
            Thread.Sleep(50);

            // blue matches both terms, red fails size > 4.
            Assert.Equal("blue", TextOf(mgr.GetMessageBySelectorNoWait("q", "color = 'blue' and size > 4")));
            // blue was consumed and red doesn't match, so after 100 ms null comes back.
            Assert.Null(mgr.GetMessageBySelectorTimeout("q", "color = 'blue'", 100));
            // red matches through the between clause although no message is green.
            Assert.Equal("red", TextOf(mgr.GetMessageBySelector("q", "size between 1 and 3 or color in ('green')")));
            Assert.Null(mgr.GetMessageNoWait("q"));

            // a doubled '=' is reported as COMMON_SELECTOR_SYNTAX_ERROR instead of simply matching
            // nothing.
            QAException e = Assert.ThrowsAny<QAException>(() => mgr.GetMessageBySelectorNoWait("q", "color = = 'x'"));
            Assert.Equal(QAException.COMMON_SELECTOR_SYNTAX_ERROR, e.ErrorCode);
        }

        [Fact]
        public void BrowseMessages()
        {
            QAManager mgr = Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT);
            QATextMessage first = Text(mgr, "one");
            first.SetIntProperty("num", 1);
            mgr.PutMessage("a", first);
            mgr.PutMessage("b", Text(mgr, "two"));

            // browsing doesn't consume: the messages of queues a and b are both counted, and b's
            // message can still be received at the end.
            Assert.Equal(2, Count(mgr.BrowseMessages()));
            Assert.Equal(1, Count(mgr.BrowseMessagesByQueue("a")));
            // first.MessageID, read after the put, finds that stored message by id.
            IEnumerator byId = mgr.BrowseMessagesByID(first.MessageID);
            Assert.True(byId.MoveNext());
            Assert.Equal("one", TextOf((QAMessage)byId.Current));
            Assert.Equal(1, Count(mgr.BrowseMessagesBySelector("num = 1")));
            Assert.Equal("two", TextOf(mgr.GetMessageNoWait("b")));
        }

        [Fact]
        public void ExplicitAcknowledgementAndRecover()
        {
            QAManager mgr = Open(AcknowledgementMode.EXPLICIT_ACKNOWLEDGEMENT);
            for (int i = 1; i <= 4; i++) {
                mgr.PutMessage("q", Text(mgr, "m" + i));
            }
            QAMessage m1 = mgr.GetMessageNoWait("q");
            mgr.Acknowledge(m1);
            mgr.GetMessageNoWait("q");
            QAMessage m3 = mgr.GetMessageNoWait("q");
            // covers m3 and the earlier unacknowledged m2 together, which is why the Recover below
            // brings back only m4.
            mgr.AcknowledgeUntil(m3);
            QAMessage m4 = mgr.GetMessageNoWait("q");
            Assert.Equal("m4", TextOf(m4));
            mgr.Recover();
            QAMessage again = mgr.GetMessageNoWait("q");
            Assert.Equal("m4", TextOf(again));
            Assert.True(again.Redelivered);
            // with everything acknowledged, the next Recover has nothing to return and q reads
            // empty.
            mgr.AcknowledgeAll();
            mgr.Recover();
            Assert.Null(mgr.GetMessageNoWait("q"));
        }

        [Fact]
        public void CancelAndQueueDepth()
        {
            QAManager mgr = Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT);
            QATextMessage out1 = Text(mgr, "out1");
            // a queue address with another store's id is outgoing: both puts count as OUTGOING for
            // that queue and in ALL, while INCOMING stays 0.
            mgr.PutMessage("other\\q", out1);
            mgr.PutMessage("other\\q", Text(mgr, "out2"));
            Assert.Equal(2, mgr.GetQueueDepth("other\\q", QueueDepthFilter.OUTGOING));
            Assert.Equal(2, mgr.GetQueueDepth(QueueDepthFilter.ALL));
            Assert.Equal(0, mgr.GetQueueDepth(QueueDepthFilter.INCOMING));

            // cancelling one unsent message by id drops the depth from 2 to 1.
            mgr.CancelMessage(out1.MessageID);
            Assert.Equal(1, mgr.GetQueueDepth("other\\q", QueueDepthFilter.OUTGOING));
        }

        [Fact]
        public void ListenersGetArrivingMessages()
        {
            // the listener thread looks for messages once a second
            QAManager mgr = Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT, "POLICY", "scheduled(1)");
            // listener delegates run off the test thread, so the list is synchronized.
            ArrayList got = ArrayList.Synchronized(new ArrayList());
            mgr.SetMessageListener("q", delegate(QAMessage msg) { got.Add(TextOf(msg)); });
            // this listener only gets messages on p whose num is 2; its delegate form also
            // receives the manager.
            mgr.SetMessageListenerBySelector2("p", "num = 2", delegate(QAManagerBase m, QAMessage msg) { got.Add(TextOf(msg)); });
            mgr.Start();
            mgr.PutMessage("q", Text(mgr, "one"));
            QATextMessage two = Text(mgr, "two");
            two.SetIntProperty("num", 2);
            mgr.PutMessage("p", two);
            // waits up to 100 × 100 ms, about 10 seconds, leaving as soon as both texts arrived;
            // the asserts then show which one is missing.
            for (int i = 0; i < 100 && got.Count < 2; i++) {
                Thread.Sleep(100);
            }
            Assert.Contains("one", got.ToArray());
            Assert.Contains("two", got.ToArray());
            mgr.Stop();
        }

        [Fact]
        public void StoreProperties()
        {
            QAManager mgr = Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT);
            mgr.SetBooleanStoreProperty("b", true);
            mgr.SetSbyteStoreProperty("sb", -2);
            mgr.SetShortStoreProperty("sh", 12);
            mgr.SetIntStoreProperty("i", 123456);
            // 1L << 40 is 1099511627776, beyond int range, so the long property is checked at more
            // than 32 bits.
            mgr.SetLongStoreProperty("l", 1L << 40);
            mgr.SetFloatStoreProperty("f", 0.5f);
            mgr.SetDoubleStoreProperty("d", 0.25);
            mgr.SetStringStoreProperty("s", "text");
            Assert.True(mgr.GetBooleanStoreProperty("b"));
            Assert.Equal(-2, mgr.GetSbyteStoreProperty("sb"));
            Assert.Equal(12, mgr.GetShortStoreProperty("sh"));
            Assert.Equal(123456, mgr.GetIntStoreProperty("i"));
            Assert.Equal(1L << 40, mgr.GetLongStoreProperty("l"));
            Assert.Equal(0.5f, mgr.GetFloatStoreProperty("f"));
            Assert.Equal(0.25, mgr.GetDoubleStoreProperty("d"));
            Assert.Equal("text", mgr.GetStringStoreProperty("s"));
            Assert.True(mgr.PropertyExists("s"));
            Assert.False(mgr.PropertyExists("missing"));
            ArrayList names = new ArrayList();
            IEnumerator en = mgr.GetStorePropertyNames();
            while (en.MoveNext()) {
                names.Add(en.Current);
            }
            Assert.Contains("sh", names.ToArray());
            // a string store property read as int fails with COMMON_GET_PROPERTY_ERROR rather than
            // being converted.
            QAException e = Assert.ThrowsAny<QAException>(() => mgr.GetIntStoreProperty("s"));
            Assert.Equal(QAException.COMMON_GET_PROPERTY_ERROR, e.ErrorCode);
        }

        [Fact]
        public void TransactionalCommitAndRollback()
        {
            // a transactional manager opens without an acknowledgement mode; its puts and gets
            // take effect at Commit.
            QATransactionalManager mgr = QAManagerFactory.Instance.CreateQATransactionalManager(Props());
            managers.Add(mgr);
            mgr.Open();
            mgr.PutMessage("q", Text(mgr, "rolled back"));
            // the uncommitted put is discarded, so q stays empty.
            mgr.Rollback();
            Assert.Null(mgr.GetMessageNoWait("q"));
            mgr.PutMessage("q", Text(mgr, "committed"));
            mgr.Commit();
            Assert.Equal("committed", TextOf(mgr.GetMessageNoWait("q")));
            // rolling back the get makes the committed message available again; the following
            // Commit consumes it for good.
            mgr.Rollback();
            Assert.Equal("committed", TextOf(mgr.GetMessageNoWait("q")));
            mgr.Commit();
            Assert.Null(mgr.GetMessageNoWait("q"));

            // a rollback counts the rolled back delivery once, however many follow
            mgr.PutMessage("q", Text(mgr, "again"));
            mgr.Commit();
            mgr.GetMessageNoWait("q");
            mgr.Rollback();
            mgr.Rollback();
            mgr.Rollback();
            // the first delivery counts 1, so reading 2 after three rollbacks, not 4, shows the
            // repeats added nothing.
            Assert.Equal(2, mgr.GetMessageNoWait("q").GetIntProperty(MessageProperties.DELIVERY_COUNT));
        }

        [Fact]
        public void SyncTransmitsMessagesForOtherStores()
        {
            // under ondemand nothing is sent until TriggerSendReceive, so the depth is still 1
            // right after the put.
            QAManager mgr = Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT, "POLICY", "ondemand",
                "ML_PROTOCOL_PARAMS", SyncServer());
            mgr.Start();
            mgr.PutMessage("other\\q", Text(mgr, "out"));
            Assert.Equal(1, mgr.GetQueueDepth(QueueDepthFilter.OUTGOING));
            mgr.TriggerSendReceive();
            Assert.True(SentWithin(mgr, 10));
            mgr.Stop();
        }

        [Fact]
        public void CompressedMessagesReadBackAsSent()
        {
            // a 50003-character text of one repeated letter, sent both as a text body and as the
            // same bytes in a binary body, must read back unchanged through compression level 9.
            QAManager mgr = Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT, "COMPRESSION_LEVEL", "9");
            string big = new string('x', 50000) + "end";
            mgr.PutMessage("q", Text(mgr, big));
            QABinaryMessage bin = mgr.CreateBinaryMessage();
            bin.WriteBinary(Encoding.ASCII.GetBytes(big));
            mgr.PutMessage("q", bin);

            Assert.Equal(big, TextOf(mgr.GetMessageNoWait("q")));
            QABinaryMessage got = (QABinaryMessage)mgr.GetMessageNoWait("q");
            // BodyLength sizes the buffer exactly, so one ReadBinary fills all 50003 bytes.
            byte[] bytes = new byte[got.BodyLength];
            got.ReadBinary(bytes);
            Assert.Equal(big, Encoding.ASCII.GetString(bytes));
        }

        [Fact]
        public void LargeTextReadsInPieces()
        {
            // a limit of 10 is below this text's size, so the received message leaves Text null
            // and the body must come through ReadText.
            QAManager mgr = Open(AcknowledgementMode.EXPLICIT_ACKNOWLEDGEMENT, "MAX_IN_MEMORY_MESSAGE_SIZE", "10");
            string text = "a" + new string('\u00e9', 40);
            mgr.PutMessage("q", Text(mgr, text));
            QATextMessage got = (QATextMessage)mgr.GetMessageNoWait("q");
            Assert.Null(got.Text);
            StringBuilder all = new StringBuilder();
            // the builder can hold no more than 3 characters, so each ReadText yields a piece of
            // at most 3; the 41-character text takes 14 calls (13 of 3, one of 2) before 0 ends
            // the loop.
            StringBuilder piece = new StringBuilder(3, 3);
            while (got.ReadText(piece) > 0) {
                all.Append(piece.ToString());
                piece.Length = 0;
            }
            Assert.Equal(text, all.ToString());
        }

        [Fact]
        public void MaxDeliveryAttemptsStopsRedelivery()
        {
            QAManager mgr = Open(AcknowledgementMode.EXPLICIT_ACKNOWLEDGEMENT);
            // with at most 2 attempts, the delivery after the first Recover (count 2) is the last;
            // after the next Recover the message isn't delivered again.
            mgr.SetIntStoreProperty(MessageStoreProperties.MAX_DELIVERY_ATTEMPTS, 2);
            mgr.PutMessage("q", Text(mgr, "poison"));
            Assert.False(mgr.GetMessageNoWait("q").Redelivered);
            mgr.Recover();
            Assert.Equal(2, mgr.GetMessageNoWait("q").GetIntProperty(MessageProperties.DELIVERY_COUNT));
            mgr.Recover();
            Assert.Null(mgr.GetMessageNoWait("q"));
        }

        [Fact]
        public void PushNotificationFromTheListenerTriggersASync()
        {
            // the stub listener runs under mono, and its first printed line is read before going
            // on, as a sign it has started.
            ProcessStartInfo psi = new ProcessStartInfo("mono", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/dblsn/bin32/dblsn.exe")));
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            Process listener = Process.Start(psi);
            listener.StandardOutput.ReadLine();
            try {
                // under ondemand the put stays queued, depth 1 a second later, until the
                // listener's notification comes in.
                QAManager mgr = Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT, "PUSH", "connected", "POLICY", "ondemand",
                    "ML_PROTOCOL_PARAMS", SyncServer());
                mgr.Start();
                Thread.Sleep(2000);
                mgr.PutMessage("other\\q", Text(mgr, "out"));
                Thread.Sleep(1000);
                Assert.Equal(1, mgr.GetQueueDepth(QueueDepthFilter.OUTGOING));

                // a line written to the stub's standard input goes out as a notification; the
                // queue then drains and the store log records it as received.
                listener.StandardInput.WriteLine("[qa]store");
                listener.StandardInput.Flush();
                Assert.True(SentWithin(mgr, 10));
                mgr.Close();
                Assert.Contains("Received a notification: [qa]store", File.ReadAllText(Path.Combine(dir, "store.log")));
            }
            finally {
                // the stub is killed whether or not the asserts pass; the manager is left to
                // Dispose.
                listener.Kill();
            }
        }

        [Fact]
        public void OpenFailsWhenNoListenerAnswers()
        {
            // SQLANY12 is pointed at the empty test directory so Open with PUSH connected can't
            // start the listener; the old value is restored in finally, and restoring null removes
            // the variable.
            string root = Environment.GetEnvironmentVariable("SQLANY12");
            Environment.SetEnvironmentVariable("SQLANY12", dir);
            try {
                QAManager mgr = QAManagerFactory.Instance.CreateQAManager(Props("PUSH", "connected"));
                QAException e = Assert.ThrowsAny<QAException>(() => mgr.Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT));
                Assert.Equal(QAException.COMMON_INIT_ERROR, e.ErrorCode);
                Assert.Contains("Could not start the listener.", e.Message);
            }
            finally {
                Environment.SetEnvironmentVariable("SQLANY12", root);
            }
        }

        [Fact]
        public void ReopenedStoreWithAcknowledgedMessagesReceivesAtOnce()
        {
            QAManager mgr = Open(AcknowledgementMode.EXPLICIT_ACKNOWLEDGEMENT);
            // all 40 messages are received and acknowledged, and one more is left unread before
            // Close.
            for (int i = 0; i < 40; i++) {
                mgr.PutMessage("q", Text(mgr, "m" + i));
            }
            for (int i = 0; i < 40; i++) {
                mgr.Acknowledge(mgr.GetMessageNoWait("q"));
            }
            mgr.PutMessage("q", Text(mgr, "last"));
            mgr.Close();

            // the delete thread clears the acknowledged messages on its own connection meanwhile
            mgr = Open(AcknowledgementMode.EXPLICIT_ACKNOWLEDGEMENT);
            // receiving 'last' must take under 5 seconds although the 40 acknowledged messages are
            // still being cleared.
            Stopwatch watch = Stopwatch.StartNew();
            Assert.Equal("last", TextOf(mgr.GetMessageNoWait("q")));
            Assert.True(watch.ElapsedMilliseconds < 5000);
        }

        [Fact]
        public void AutomaticPolicySendsEachPutAtOnce()
        {
            QAManager mgr = Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT, "POLICY", "automatic",
                "ML_PROTOCOL_PARAMS", SyncServer());
            mgr.Start();
            mgr.PutMessage("other\\q", Text(mgr, "first"));
            Assert.True(SentWithin(mgr, 10));
            // the sync thread now sleeps its schedule period (60 seconds) unless a put wakes it
            mgr.PutMessage("other\\q", Text(mgr, "second"));
            Assert.True(SentWithin(mgr, 10));
            mgr.Stop();
        }

        [Fact]
        public void TransactionalTriggerSendReceiveSyncs()
        {
            // the transactional form of SyncTransmitsMessagesForOtherStores; the depth is read
            // after Commit, once the put belongs to the store.
            QATransactionalManager mgr = QAManagerFactory.Instance.CreateQATransactionalManager(Props("POLICY", "ondemand",
                "ML_PROTOCOL_PARAMS", SyncServer()));
            managers.Add(mgr);
            mgr.Open();
            mgr.Start();
            mgr.PutMessage("other\\q", Text(mgr, "out"));
            mgr.Commit();
            Assert.Equal(1, mgr.GetQueueDepth(QueueDepthFilter.OUTGOING));
            mgr.TriggerSendReceive();
            Assert.True(SentWithin(mgr, 10));
            mgr.Stop();
        }

        [Fact]
        public void GetMessageTimeoutWaitsNoLongerThanItsTimeout()
        {
            // nothing ever arrives on q, so the call runs out its timeout: at least 1200 ms and no
            // more than 2400 ms.
            QAManager mgr = Open(AcknowledgementMode.IMPLICIT_ACKNOWLEDGEMENT);
            Stopwatch watch = Stopwatch.StartNew();
            Assert.Null(mgr.GetMessageTimeout("q", 1200));
            Assert.InRange(watch.ElapsedMilliseconds, 1200, 1200 * 2);
        }
    }
}
