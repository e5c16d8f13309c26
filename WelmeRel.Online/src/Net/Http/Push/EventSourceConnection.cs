/*
 * Streams push packets to an HTTP client as server-sent events, each framed as "data:" plus JSON
 * plus a blank line, optionally gzip-compressed. Sent packets are kept in a buffer. When the
 * connection restarts with a seqId query value, the packets after that one are sent again. A
 * "pong" command from the client marks the buffer to be cleared on the next packet. Writes go
 * straight to the output stream with a flush or, when ASYNC_WRITE is set, through a queue drained
 * by chained BeginWrite calls with one write outstanding at a time.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Privitix.Profiling;
using Ionic.Zlib;
using NLog;
using Privitix.Serialization;
using Privitix.Collections;
using System.Threading;
using WelmeRel.Online.Net.Http.Push.Message;
using System.Collections.Generic;

namespace WelmeRel.Online.Net.Http.Push
{
    // http://dev.w3.org/html5/eventsource/
    public class EventSourceConnection : HttpPushConnection
    {
        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Packets in the order they were passed to PacketToClient, kept so DoRestart can resend
        /// them.
        /// </summary>
        List<Packet> m_lstSentBuffer = new List<Packet>();
        private Boolean m_bClearSentBuffer = false;

        private readonly static Byte[] DATA = new Byte[] { (byte)'d', (byte)'a', (byte)'t', (byte)'a', (byte)':' };
        private readonly static Byte[] EOP = new Byte[] { (byte)'\n', (byte)'\n' };

        /// <summary>
        /// The buffer is cleared once it reaches this many packets, even without a pong.
        /// </summary>
        private static readonly Int32 MAX_SEND_BUFFER_CAPACITY = 100000;

        /// <summary>
        /// Static, so it switches every connection between queued asynchronous writes and a
        /// synchronous write and flush.
        /// </summary>
        public static Boolean ASYNC_WRITE = false;

        public EventSourceConnection(HttpListenerContext context) : base(context)
        {
            setup(context);
        }

        private BlockingQueue<Byte[]> _writeQueue = new BlockingQueue<Byte[]>();
        /// <summary>
        /// 0/1 latch that is 1 while a BeginWrite is outstanding, so buffers go out one after
        /// another in queue order.
        /// </summary>
        private Int32 _WriteQueueLatch = 0;

        private void setup(HttpListenerContext context)
        {
            //The text/event-stream mimetype is required!
            context.Response.Headers.Add("Content-Type: text/event-stream");
            context.Response.Headers.Add("Cache-Control: no-cache");
            context.Response.Headers.Add("Connection: keep-alive");
        }

        protected override System.IO.Stream CreateStream(HttpListenerContext context)
        {
            Stream outStream = null;
	
            String encoding = context.Request.Headers["Accept-Encoding"];
            if (!(String.IsNullOrEmpty(encoding)) && encoding.IndexOf("gzip", StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                context.Response.Headers.Add("Content-Encoding: gzip");
                // Sync flushing makes each event leave the compressor on Flush rather than wait
                // for more data.
                outStream = new GZipStream(context.Response.OutputStream, CompressionMode.Compress);
				((GZipStream)outStream).FlushMode = FlushType.Sync;
            }
            else
            {
                context.Response.Headers.Add("Content-Encoding: utf-8");
                outStream = context.Response.OutputStream;
            }

            return outStream;
        }

        protected override Boolean IsStream
        {
            get { return true; }
            }

        protected override void DoRestart()
        {
            _writeQueue = new BlockingQueue<Byte[]>();
            setup(Context);
            DoStart();

            Int64 lResentFromSqnr = 0;
            // A missing or unparsable seqId leaves 0, which skips resending.
            Int64.TryParse(Context.Request.QueryString["seqId"], out lResentFromSqnr);
            if (lResentFromSqnr > 0 && lResentFromSqnr < LastSentID)
            {
                Packet pkt = new Packet(lResentFromSqnr);
                // Found using Packet's comparison. On a hit at index 1 of four buffered packets,
                // indices 2 and 3 are resent and 0 and 1 are removed. A miss resends nothing.
                Int32 iStart = m_lstSentBuffer.BinarySearch(pkt);
                if (iStart >= 0)
                {
                    iStart++;
                    for (Int32 i = iStart; i < m_lstSentBuffer.Count; i++)
                        Send(m_lstSentBuffer[i]);
                    
                    m_lstSentBuffer.RemoveRange(0, iStart);
                }
            }
        }

        protected override void DoStart()
        {
            Send(new Packet(0).Add(new WelmeRel.Online.Net.Http.Push.Message.ConnectionInfo("open", ID), new List<Int32>(), "sys"));
        }

        protected override void PacketToClient(Packet packet)
        {
            try
            {
                Send(packet);
            }
            finally
            {
                // The packet is recorded in finally, so it stays available for resending even if
                // Send throws. A clear caused by a pong leaves the buffer holding only this
                // packet.
                if (m_bClearSentBuffer || MAX_SEND_BUFFER_CAPACITY <= m_lstSentBuffer.Count)
                {
                    if (MAX_SEND_BUFFER_CAPACITY <= m_lstSentBuffer.Count)
                        m_nlog.Error("Max capacity of 'sent buffer' reached. Force clear");

                    m_lstSentBuffer.Clear();
                    m_bClearSentBuffer = false;
                }

                m_lstSentBuffer.Add(packet);
            }
        }

        protected void Send(Object data)
        {
            // For JSON of 7 bytes the buffer is 14 bytes: 5 for the prefix, 7 for the JSON and 2
            // for the closing newlines.
            byte[] json = Encoding.UTF8.GetBytes(Json.ToJson(data));
            byte[] buffer = new byte[json.Length+7]; // data: [json][newline]\n
            Array.Copy(DATA, 0, buffer, 0, 5);
            Array.Copy(json, 0, buffer, 5, json.Length);
            Array.Copy(EOP, 0, buffer, 5 + json.Length, 2);
            if (ASYNC_WRITE)
            {
                writeData(buffer);
            }
            else
            {
            OutputStream.Write(buffer, 0, buffer.Length);
            OutputStream.Flush();
            }
        }

        private void writeData(byte[] data)
        {
            _writeQueue.Enqueue(data);
            _processAsyncWriteQueue();
        }

        private void _processAsyncWriteQueue()
        {
            try
            {
                if (Interlocked.CompareExchange(ref _WriteQueueLatch, 1, 0) == 0)
                {
                    byte[] buffer;
                    if (_writeQueue.TryDequeue(out buffer, 0))
                    {
                        OutputStream.BeginWrite(buffer, 0, buffer.Length, _writeAsyncCallback, null);
                    }
                }
            }
            catch (HttpListenerException)
            {
                // A listener exception on BeginWrite hibernates the connection and frees the latch
                // instead of propagating.
                Hibernate();
                ProfilerManager.ProfileOneShot("Push", "Pool");
                Interlocked.Exchange(ref _WriteQueueLatch, 0);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("BeginWrite async", ex);
                Interlocked.Exchange(ref _WriteQueueLatch, 0);
                throw;
            }
        }

        private void _writeAsyncCallback(IAsyncResult asyncResult)
        {
            try
            {
                try
                {
                    OutputStream.EndWrite(asyncResult);

                    byte[] buffer;
                    if (_writeQueue.TryDequeue(out buffer, 0))
                        OutputStream.BeginWrite(buffer, 0, buffer.Length, _writeAsyncCallback, null);
                    else
                    {
                        // Releasing the latch and then checking Count again picks up a buffer
                        // enqueued after the dequeue failed, whose writeData found the latch still
                        // held.
                        Interlocked.Exchange(ref _WriteQueueLatch, 0);
                        if (_writeQueue.Count > 0)
                        {
                            _processAsyncWriteQueue();
                        }
                    }
                }
                catch (HttpListenerException)
                {
                    Interlocked.Exchange(ref _WriteQueueLatch, 0);
                    Hibernate();
                    ProfilerManager.ProfileOneShot("Push", "Pool");
                }
                catch (Exception ex)
                {
                    Interlocked.Exchange(ref _WriteQueueLatch, 0);
                    m_nlog.ErrorException("WriteAsync Callback", ex);
                    // Any other write failure ends the connection.
                    Dispose();
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the handlers above so that none escapes the completion
                // callback.
                m_nlog.ErrorException("Final WriteAsync Callback", ex);
            }
            }

        protected override void ProcessCommand(String command, HttpListenerContext context)
        {
            // The client's pong makes the next PacketToClient clear the sent buffer before adding
            // its packet.
            if (command == "pong") m_bClearSentBuffer = true;
        }

        private static IEnumerable<Byte[]> escape(Byte[] data)
        {
            int start = 0;
            for (int index = 0; index < data.Length; index++)
            {
                // Splits at each '\n' byte. Because start is set to the newline's index, each
                // piece after the first begins with that newline, and the piece from the last
                // newline to the end is yielded unless that newline is the final byte.
                if (data[index] == '\n')
                {
                    Byte[] line = new Byte[index - start];
                    Array.Copy(data, start, line, 0, line.Length);
                    start = index;
                    yield return line;
                }
            }

            if (start != data.Length - 1)
            {
                Byte[] line = new Byte[data.Length - start];
                Array.Copy(data, start, line, 0, line.Length);
                yield return line;
            }
        }

        protected override int MaxFillTime
        {
            get
            {
                return 0;
            }
        }
        protected override int MinFillSize
        {
            get
            {
                return 0;
            }
        }
        protected override int MaxFillSize
        {
            get
            {
                return 500;
            }
        }

        public override void Dispose()
        {
            _writeQueue.Close();
            _writeQueue = null;
            m_lstSentBuffer = null;
            base.Dispose();
        }
    }
}
