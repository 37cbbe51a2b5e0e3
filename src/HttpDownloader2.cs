using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Downloads one file in the background into the temporary cache folder, under the URL's file
/// name, and checks its size and MD5.
/// </summary>
public class HttpDownloader2 : IDisposable
{
    private readonly string _url;
    private readonly string _checksum;
    private readonly long _size;
    private readonly string _filePath;
    private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
    private long _downloadedLength;
    private volatile bool _isDone;
    private volatile bool _success;
    private volatile string _error;

    public HttpDownloader2(string url, string checksum, long size)
    {
        _url = url;
        _checksum = checksum;
        _size = size;
        _filePath = Path.Combine(Application.temporaryCachePath, Path.GetFileName(new Uri(url).LocalPath));
    }

    public long DownloadedLength { get { return Interlocked.Read(ref _downloadedLength); } }

    public bool IsDone { get { return _isDone; } }

    public bool Success { get { return _success; } }

    public string error { get { return _error; } }

    /// <summary>
    /// A file already there whole, with the right MD5, is done at once.
    /// </summary>
    public void DownloadAsync()
    {
        if (_CheckFile() == null)
        {
            _downloadedLength = _size;
            _success = true;
            _isDone = true;
            return;
        }
        Task.Run(_Download);
    }

    public void Stop()
    {
        _cancel.Cancel();
    }

    public void Dispose()
    {
        Stop();
    }

    private async Task _Download()
    {
        try
        {
            using (HttpClient client = new HttpClient())
            using (HttpResponseMessage response = await client.GetAsync(_url, HttpCompletionOption.ResponseHeadersRead, _cancel.Token))
            {
                response.EnsureSuccessStatusCode();
                using (Stream input = await response.Content.ReadAsStreamAsync(_cancel.Token))
                using (FileStream output = new FileStream(_filePath, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[8192];
                    int length;
                    while ((length = await input.ReadAsync(buffer, 0, buffer.Length, _cancel.Token)) > 0)
                    {
                        output.Write(buffer, 0, length);
                        Interlocked.Add(ref _downloadedLength, length);
                    }
                }
            }
            _error = _CheckFile();
        }
        catch (Exception e)
        {
            _error = e.Message;
        }
        if (_error != null)
        {
            Debug.LogError(_error);
            // A file that is not whole is not kept, or the next start would take it as downloaded.
            File.Delete(_filePath);
        }
        _success = _error == null;
        _isDone = true;
    }

    /// <summary>
    /// Null when the file is whole and its MD5 (lower-case hex) equals the checksum, else why not.
    /// </summary>
    private string _CheckFile()
    {
        if (!File.Exists(_filePath))
        {
            return "no file: " + _filePath;
        }
        long length = new FileInfo(_filePath).Length;
        if (length != _size)
        {
            return string.Format("{0} has {1} bytes, not {2}", _url, length, _size);
        }
        using (FileStream stream = File.OpenRead(_filePath))
        {
            string md5 = Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant();
            return md5 == _checksum ? null : string.Format("{0} has MD5 {1}, not {2}", _url, md5, _checksum);
        }
    }
}
