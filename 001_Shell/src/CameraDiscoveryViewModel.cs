using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Timers;
using SoldeNiaTools.Communicators;
using SoldeNiaTools.Droid;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Models;

public sealed partial class CameraDiscoveryViewModel
{
    private readonly IZeroConfDetector _iZeroConfDetector;
    private readonly IDispatcher _iDispatcher;

    private readonly ObservableCollection<CameraInfo> _cameras = new ObservableCollection<CameraInfo>();

    /// <summary>
    /// The fields are assigned before the timer and detector task start, which read them.
    /// </summary>
    public CameraDiscoveryViewModel(IZeroConfDetector nearbyCameras, IDispatcher iDispatcher)
    {
        this._iZeroConfDetector = nearbyCameras;
        this._iDispatcher = iDispatcher;
        // Polls the detector every 4 seconds (4000 ms) for newly discovered cameras.
        var timerPoll = new Timer
        {
            Interval = TimeSpan.FromSeconds(4).TotalMilliseconds,
        };
        timerPoll.Elapsed += _timerPoll_Elapsed;
        timerPoll.Start();
        Task.Run(InitializeDetector);
    }

    /// <summary>
    /// The first poll runs straight away, so cameras already announced are listed without
    /// waiting for the first tick.
    /// </summary>
    private void InitializeDetector() => _timerPoll_Elapsed(this, null);

    /// <summary>
    /// async void timer handler: a failing detector or connect ends this tick, and the next tick
    /// tries again. Ticks can overlap if a connect takes longer than 4 seconds.
    /// </summary>
    private async void _timerPoll_Elapsed(object? sender, ElapsedEventArgs e)
    {
        try
        {
            IEnumerable<CameraInfo> cameras = await Task.Run(() => _iZeroConfDetector.Cameras);
            foreach (CameraInfo camera in cameras)
            {
                var com = new SubCTCPClient();
                // Skips cameras already listed or without a TCP address, so each camera is probed only
                // until it is added.
                if (_cameras.Contains(camera) || camera.TCPAddress == null)
                    continue;
                // Port 8888 is where a camera is probed; a failed connect leaves the camera out so it
                // is retried on the next tick.
                if (!await com.ConnectAsync(new EthernetAddress(camera.TCPAddress.Address, 8888, string.Empty)))
                {
                    Console.WriteLine("Unable to connect to SubCam at " + camera);
                    continue;
                }
                // When the probe connection drops, the camera is removed so a later tick can
                // rediscover and add it again.
                com.IsConnectedChanged += (s, isConn) =>
                {
                    if (!isConn)
                        this._iDispatcher.Invoke(() => _cameras.Remove(camera));
                };

                // The collection is bound to the UI, so changes go through the dispatcher rather than
                // the timer thread; there an overlapping tick that listed the camera first wins.
                this._iDispatcher.Invoke(() =>
                {
                    if (!_cameras.Contains(camera))
                        _cameras.Add(camera);
                });
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Camera discovery failed: " + ex.Message);
        }
    }
    public ObservableCollection<CameraInfo> Cameras => _cameras;
}
