/*
 * Contract for a media player wrapper used by scripting: open a file URI, play, stop, close or
 * cancel, set volume and balance, read or replace the WPF MediaClock, and expose a
 * CancellationToken.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using Amazon.Runtime;
using Amazon.Polly;
using Amazon.Polly.Model;
using NAudio.CoreAudioApi;
using System.Media;
using Newtonsoft.Json;
using TormeLia.Helpers;

namespace TormeLia.Scripting
{
    public interface IMediaPlayerWrapper
    {
        void SetVolume(int vol);
        void SetBalance(int bal);
        void Cancel();
        void Close();
        void Stop();
        void Open(Uri sFile);
        System.Windows.Media.MediaClock GetClock();
        void SetClock(System.Windows.Media.MediaClock clock);
        void Play();
        CancellationToken GetToken();
    }
}
