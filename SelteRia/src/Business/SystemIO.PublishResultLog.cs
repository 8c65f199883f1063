/*
 * Publishes results into a per-message dictionary and runs a logging loop. Log drains the shared
 * lock_object queue in batches under Lock and passes each batch to LogLock, which buffers small
 * batches in sampleLog up to max_sample_size and writes the buffer, or a batch too large to fit,
 * through saveLog. Alongside the loop, a timer repeatedly calls CommitLogProcess to write
 * performance data to the event log. The loop and the timer stop together once no lines have
 * arrived for longer than TimeOutCount seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Reflection.Emit;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ZenvaFen;
using System.IO.Compression;
using Microsoft.Extensions.Logging.Abstractions;
using System.Net.Mail;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using SelteRia.Model;
using SelteRia.Model.TDArchive;
using ZenvaFen.Extensions;
using SelteRia.Model.Daily;
using HtmlAgilityPack;
using System.Net.Http;
using System.Text.Json;
using System.ComponentModel.DataAnnotations.Schema;
using SelteRia.Business;
using Microsoft.Extensions.Primitives;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// Projects each of the publisher's results into a PublishResult (status, display name,
        /// message, group) and stores the list under the publisher's MessageID through AddOrUpdate.
        /// </summary>
        public static void SetPublishResult(Dictionary<Guid, PublishResult> PublishResultDictionary,
                                                    ServiceBusPublisher publisher)
        {
            PublishResultDictionary.AddOrUpdate(publisher.MessageID,
                                        publisher.publishResults.
                                            Select(
                                                a =>
                                                    new PublishResult()
                                                    {
                                                        Success = a.Status,
                                                        Name = a.DisplayName,
                                                        Details = a.StatusMessage,
                                                        PublishedGroup = a.PublishGroup
                                                    }).ToList());

        }

        /// <summary>
        /// Blocks the calling thread until the queue stays idle; the logged content comes from
        /// lock_object, while lines only feed the checksum file.
        /// </summary>
        public static void Log(string[] lines, bool Checksum, EventLog event_log)
        {
            // Fires CommitLogProcess at once and then every TimeOut, with event_log as its state.
            System.Threading.Timer timer = new System.Threading.Timer(CommitLogProcess, event_log, TimeSpan.Zero, TimeOut);

            if (Checksum)
            {
                // An empty MessageID skips the checksum file, since the file name is built from
                // it.
                if (Environment.MessageID != Guid.Empty)
                    TDSUtility.Write(lines, @"\CheckSum\" + RootLogFolder + @"\CheckSum_" + Environment.MessageID.ToString() + @".txt");
            }

            double total_seconds = 0;

            int repeat = 0;

            while (true)
            {
                IEnumerable<string> lines_ = Enumerable.Empty<string>();

                if (lock_object.Count > 0)
                {
                    // Any new batch restarts the idle count.
                    total_seconds = 0;

                    lock (Lock)
                    {
                        // Duplicates are dropped and a copy is taken before clearing, so lines
                        // added after the lock is released wait for the next pass.
                        lines_ = lock_object.Distinct().ToList();

                        lock_object.Clear();
                    }
                }

                // Example: with TimeOut at 5 seconds and TimeOutCount at 30, the loop exits on the
                // sixth empty pass after a batch, when the total reaches 35.
                total_seconds += TimeOut.TotalSeconds;

                // A non-empty batch loops again without sleeping, so a busy queue is drained back
                // to back.
                if (lines_.Count() > 0)
                {
                    lines_ = lines_.ToList();

                    LogLock(lines_);
                }
                else
                {
                    if (TimeOutCount < total_seconds)
                    {
                        lock (Lock)
                        {
                            // Cancel the timer.
                            timer.Change(Timeout.Infinite, Timeout.Infinite);

                            Environment.Count.Clear();

                            timer = null;
                        }

                        break;
                    }

                    Thread.Sleep(TimeOut);
                }
            }
        }

        private static void CommitLogProcess(object state)
        {
            // The state must be the EventLog passed by Log; failures after this cast go to Audit
            // instead of leaving the timer callback.
            EventLog event_log = (EventLog)state;

            try
            {
                SetProcessName();

                var list_perf = ReadPerformanceData();

                // A null result writes nothing; otherwise the lines form one Information entry
                // under the Performance event ID and category.
                if (list_perf is not null)
                {
                    event_log.WriteEntry(string.Join("\r\n", list_perf), EventLogEntryType.Information, (int)EventLogItem.EventID.Performance, (short)EventLogItem.Performance.Namespace);
                }
            }
            catch (Exception ex)
            {
                Audit(ex, "CommitLogProcess(object state)");
            }
        }

        private static void LogLock(IEnumerable<string> lines_)
        {
            long length = string.Join("\r\n", lines_).Length;

            // The buffer is flushed when the batch alone exceeds max_sample_size or when the queue
            // has emptied, so no more lines are pending.
            if (max_sample_size < length || lock_object.Count == 0)
            {
                if (sampleLog.Length > 0)
                {
                    string contents = sampleLog.ToString();

                    if (contents.Length > max_sample_size)
                        contents = contents.Substring(0, max_sample_size);

                    List<string> list_perf = null;

                    // Performance data is saved after the flushed buffer only when the queue is
                    // empty.
                    if (lock_object.Count == 0)
                        list_perf = ReadPerformanceData();

                    saveLog(sampleLog.ToString());

                    if (lock_object.Count == 0 && list_perf != null)
                        saveLog(string.Join("\r\n", list_perf));

                    sampleLog.Clear();
                }
            }

            // Lines are added only when the batch stays within max_sample_size; other lines are
            // saved on their own.
            if ((max_sample_size >= sampleLog.Length + length))
            {
                // After a flush the current batch lands in the emptied buffer when it fits, so a
                // later flush writes it.
                sampleLog.AppendLine(string.Join("\r\n", lines_));
            }
            else
            {
                // Example: with max_sample_size 1000 and more lines queued, a 300-character batch
                // against an 800-character buffer is saved alone and the buffer is kept.
                saveLog(string.Join("\r\n", lines_));
            }
        }
    }
}
