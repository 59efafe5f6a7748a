// Stand-in for the host framework: an object behind an async lock, and CSV files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using Nito.AsyncEx;

namespace UC.Common.Misc
{
    /// <summary>
    /// One object behind an async reader/writer lock. A wait for the lock that runs out throws
    /// OperationCanceledException.
    /// </summary>
    public class AsyncLocked<T>
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        private static readonly TimeSpan ShortTimeout = TimeSpan.FromSeconds(15);

        private readonly AsyncReaderWriterLock readerWriterLock = new AsyncReaderWriterLock();

        private T value;

        public AsyncLocked()
        {
        }

        public AsyncLocked(T value)
        {
            this.value = value;
        }

        public async Task<TResult> ReaderLockForResult<TResult>(Func<T, Task<TResult>> read, bool shortTimeout = false)
        {
            using (var wait = new CancellationTokenSource(shortTimeout ? ShortTimeout : Timeout))
            using (await readerWriterLock.ReaderLockAsync(wait.Token))
            {
                return await read(value);
            }
        }

        public Task UpdateObject(Func<T, Task<T>> update)
        {
            return UpdateObjectForResult(async current => Tuple.Create(true, await update(current)));
        }

        public async Task<TResult> UpdateObjectForResult<TResult>(Func<T, Task<Tuple<TResult, T>>> update, TimeSpan? timeout = null)
        {
            using (var wait = new CancellationTokenSource(timeout ?? Timeout))
            using (await readerWriterLock.WriterLockAsync(wait.Token))
            {
                Tuple<TResult, T> result = await update(value);
                value = result.Item2;
                return result.Item1;
            }
        }
    }

    public class CsvFile
    {
        private readonly Dictionary<string, int> columns = new Dictionary<string, int>();

        public List<string[]> Lines { get; } = new List<string[]>();

        public string this[int row, string column] => Lines[row][columns[column]];

        public static CsvFile ParseString(string text, char separator, bool hasHeader)
        {
            var file = new CsvFile();
            var configuration = new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = separator.ToString(), HasHeaderRecord = hasHeader };
            using (var parser = new CsvParser(new StringReader(text), configuration))
            {
                if (hasHeader && parser.Read())
                {
                    for (int i = 0; i < parser.Record.Length; i++)
                    {
                        file.columns[parser.Record[i]] = i;
                    }
                }
                while (parser.Read())
                {
                    file.Lines.Add(parser.Record);
                }
            }
            return file;
        }
    }
}
