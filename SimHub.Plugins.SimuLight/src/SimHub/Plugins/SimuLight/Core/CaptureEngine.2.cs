/*
 * Captures a desktop output through DXGI desktop duplication and shrinks each frame on the GPU to
 * a quarter of its width and height. GetLatestFrame acquires a frame, copies it into a mipmapped
 * texture, generates mips and copies mip level 2 into a CPU-readable staging texture. ProcessFrame
 * then copies those pixels into the shared CaptureState bitmap, and RefreshPreview turns that
 * bitmap into a WPF image. Both bitmap writers run inside GetLock, so code that also takes the
 * lock never sees a half-written frame. Textures are created on the first frame from the desktop
 * size read once in the constructor.
 */
using System;
using System.Threading;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using ACToolsUtilities;

namespace Simhub.Plugins.SimuLight.Core;

public class CaptureEngine : IDisposable
{
    private readonly SharpDX.Direct3D11.Device _device;
    private OutputDescription _outputDescription;
    private readonly OutputDuplication _outputDuplication;
    private Texture2D _stagingTexture;
    private Texture2D _smallerTexture;
    private ShaderResourceView _smallerTextureView;

    /// <summary>
    /// Mip level n halves each side n times, so level 2 is a quarter per side; scalingFactor has to
    /// stay equal to 2^mipMapLevel or the staging texture size will not match the copied mip.
    /// </summary>
    private const int mipMapLevel = 2;
    private const int scalingFactor = 4; // 2^mipMapLevel
    [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
    public static extern void CopyMemory(IntPtr dest, IntPtr source, int Length);
    public CaptureState CaptureState { get; } = new CaptureState();
    private object Lock = new object();

    /// <summary>
    /// Resolves the adapter and output by index and starts duplication; each failure is rethrown as
    /// CaptureEngineException, keeping the SharpDX error as inner exception except for the
    /// duplication-limit case.
    /// </summary>
    public CaptureEngine(int whichGraphicsCardAdapter, int whichOutputDevice)
    {
        // Init objects required for copying image
        Adapter1 adapter;
        try
        {
            adapter = new Factory1().GetAdapter1(whichGraphicsCardAdapter);
        }
        catch (SharpDXException e)
        {
            throw new CaptureEngineException("Could not find the specified graphics card adapter.", e);
        }

        _device = new SharpDX.Direct3D11.Device(adapter);

        Output output;
        try
        {
            output = adapter.GetOutput(whichOutputDevice);
        }
        catch (SharpDXException e)
        {
            throw new CaptureEngineException("Could not find the specified output device.", e);
        }

        var output1 = output.QueryInterface<Output1>();
        // Desktop bounds are read only here and every texture size derives from them, so a later
        // resolution change is not picked up by this instance.
        _outputDescription = output.Description;

        try
        {
            _outputDuplication = output1.DuplicateOutput(_device);
        }
        catch (SharpDXException e)
        {
            // NotCurrentlyAvailable means the duplication limit is reached and gets its own
            // message without an inner exception.
            if (e.ResultCode.Code == SharpDX.DXGI.ResultCode.NotCurrentlyAvailable.Result.Code)
            {
                throw new CaptureEngineException(
                   "There is already the maximum number of applications using the Desktop Duplication API running, please close one of the applications and try again.");
            }
            throw new CaptureEngineException("Could not duplicate the specified output device.", e);
        }
    }

    /// <summary>
    /// Returns null when no new frame arrived within the acquire timeout; otherwise returns the
    /// same CaptureState instance each time, updated in place.
    /// </summary>
    public CaptureState GetLatestFrame()
    {
        if (!RetrieveFrame())
        {
            return null;
        }

        ProcessFrame();
        return this.CaptureState;
    }

    private bool RetrieveFrame()
    {
        // Init texture
        int width = _outputDescription.DesktopBounds.GetWidth();
        int height = _outputDescription.DesktopBounds.GetHeight();

        if (_stagingTexture == null)
        {
            // Sized like mip level 2, for example 1920x1080 becomes 480x270; this is the only
            // texture the CPU maps.
            _stagingTexture = new Texture2D(_device, new Texture2DDescription
            {
                CpuAccessFlags = CpuAccessFlags.Read,
                BindFlags = BindFlags.None,
                Format = Format.B8G8R8A8_UNorm,
                Width = width / scalingFactor,
                Height = height / scalingFactor,
                OptionFlags = ResourceOptionFlags.None,
                MipLevels = 1,
                ArraySize = 1,
                SampleDescription = { Count = 1, Quality = 0 },
                Usage = ResourceUsage.Staging
            });
        }

        // Get frame and copy it into the texture

        SharpDX.DXGI.Resource desktopResource;
        try
        {
            if (_outputDuplication == null)
            {
                throw new Exception("_outputDuplication is null");
            }
            // Waits up to 10000 ms for a new desktop frame; a timeout makes the method return
            // false instead of throwing.
            _outputDuplication.AcquireNextFrame(10000, out _, out desktopResource);
        }
        catch (SharpDXException e)
        {
            if (e.ResultCode.Code == SharpDX.DXGI.ResultCode.WaitTimeout.Result.Code)
            {
                return false;
            }
            throw new CaptureEngineException("Failed to acquire next frame.", e);
        }

        // Generate smaller texture to downsample
        // Mip 0 is the exact same as the desktop image
        // Mip 1 is downsampled 4x, 2 in each direction
        // Mip 2 is downsampled 16x, 4 in each direction
        if (desktopResource == null)
        {
            throw new Exception("desktopResource is null");
        }

        if (_smallerTexture == null)
        {
            // Full-size texture with mip levels 0 to 2; GenerateMips needs both ShaderResource and
            // RenderTarget binding plus the GenerateMipMaps option.
            _smallerTexture = new Texture2D(_device, new Texture2DDescription
            {
                CpuAccessFlags = CpuAccessFlags.None,
                BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
                Format = Format.B8G8R8A8_UNorm,
                Width = width,
                Height = height,
                OptionFlags = ResourceOptionFlags.GenerateMipMaps,
                MipLevels = 3,
                ArraySize = 1,
                SampleDescription = { Count = 1, Quality = 0 },
                Usage = ResourceUsage.Default
            });

            _smallerTextureView = new ShaderResourceView(_device, _smallerTexture);
        }

        using (var tempTexture = desktopResource.QueryInterface<Texture2D>())
        {
            if (_device == null)
            {
                throw new Exception("_device is null");
            }

            if (_device.ImmediateContext == null)
            {
                throw new Exception("_device.ImmediateContext is null");
            }

            // Copies the acquired desktop image into mip 0 of the mipmapped texture.
            _device.ImmediateContext.CopySubresourceRegion(tempTexture, 0, null, _smallerTexture, 0);
        }

        // The duplicated frame must be released before the next AcquireNextFrame; its pixels
        // already live in _smallerTexture, so the rest of the work does not need it.
        _outputDuplication.ReleaseFrame();

        // Fills mips 1 and 2 from mip 0 by GPU downsampling, then copies mip 2 into the staging
        // texture whose size matches it.
        _device.ImmediateContext.GenerateMips(_smallerTextureView);
        _device.ImmediateContext.CopySubresourceRegion(_smallerTexture, mipMapLevel, null, _stagingTexture, 0);

        desktopResource.Dispose();

        return true;
    }

    /// <summary>
    /// Runs the action under the engine lock, serializing it with ProcessFrame and RefreshPreview,
    /// which both write the CaptureState bitmaps inside it.
    /// </summary>
    public void GetLock(Action a)
    {
        lock (this.Lock)
        {
            a();
        }
    }

    /// <summary>
    /// Copies the current Capture bitmap into the WPF Preview bitmap, recreating Preview whenever
    /// its size differs; does nothing before the first captured frame.
    /// </summary>
    public void RefreshPreview()
    {
        this.GetLock(() =>
        {
            System.Drawing.Bitmap image = CaptureState.Capture;

            if (image == null)
            {
                return;
            }

            if (CaptureState.Preview == null || CaptureState.Preview.Width != CaptureState.Capture.Width || CaptureState.Preview.Height != CaptureState.Capture.Height)
            {
                CaptureState.Preview = new WriteableBitmap(CaptureState.Capture.Width, CaptureState.Capture.Height, 96, 96, PixelFormats.Pbgra32, null);
            }

            WriteableBitmap wb = CaptureState.Preview;
            BitmapData dataSource = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                wb.Lock();
                // Copies BackBufferStride times height bytes in one block, then marks the whole
                // image dirty and unlocks so WPF redraws it; UnlockBits runs even if the copy
                // throws.
                CopyMemory(wb.BackBuffer, dataSource.Scan0, wb.BackBufferStride * image.Height);
                wb.AddDirtyRect(new Int32Rect(0, 0, image.Width, image.Height));
                wb.Unlock();
            }
            finally
            {
                image.UnlockBits(dataSource);
            }
        });
    }

    /// <summary>
    /// Maps the staging texture for reading and copies its rows into CaptureState.Capture, reusing
    /// the bitmap when its size still matches.
    /// </summary>
    private void ProcessFrame()
    {
        var mapSource = _device.ImmediateContext.MapSubresource(_stagingTexture, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None);
        var width = _outputDescription.DesktopBounds.GetWidth() / scalingFactor;
        var height = _outputDescription.DesktopBounds.GetHeight() / scalingFactor;

        this.GetLock(() =>
        {
            Bitmap image;

            if (CaptureState.Capture != null && CaptureState.Capture.Width == width &&
                CaptureState.Capture.Height == height)
            {
                image = CaptureState.Capture;
            }
            else
            {
                // The new bitmap is published before the old one is disposed, and both happen
                // under the lock.
                Bitmap oldCapture = CaptureState.Capture;
                CaptureState.Capture = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                oldCapture?.Dispose();

                image = CaptureState.Capture;
            }

            Rectangle bounds = new Rectangle(0, 0, width, height);
            BitmapData mapDest = image.LockBits(bounds, ImageLockMode.WriteOnly, image.PixelFormat);

            try
            {
                IntPtr sourcePtr = mapSource.DataPointer;
                IntPtr destPtr = mapDest.Scan0;
                // GPU row pitch can be padded beyond width*4; when it equals the bitmap stride one
                // block copy suffices, otherwise each row copies width*4 bytes (1920 for a
                // 480-wide capture) and each pointer advances by its own pitch.
                if (mapSource.RowPitch == mapDest.Stride)
                {
                    Utilities.CopyMemory(destPtr, sourcePtr, height * mapDest.Stride);
                }
                else
                {
                    for (int y = 0; y < height; y++)
                    {
                        Utilities.CopyMemory(destPtr, sourcePtr, width * 4);
                        sourcePtr = IntPtr.Add(sourcePtr, mapSource.RowPitch);
                        destPtr = IntPtr.Add(destPtr, mapDest.Stride);
                    }
                }
            }
            finally
            {
                image.UnlockBits(mapDest);
            }

            // Unmapping waits until after the copy because mapSource.DataPointer is only valid
            // while the texture is mapped.
            _device.ImmediateContext.UnmapSubresource(_stagingTexture, 0);
        });
    }

    public bool IsDisposed { get; private set; }

    /// <summary>
    /// Per-side reduction between desktop and Capture: with 4, a 480-pixel-wide capture covers 1920
    /// desktop pixels.
    /// </summary>
    public static int ScalingFactor => scalingFactor;

    /// <summary>
    /// Marks the engine disposed and releases the textures, view, duplication and device.
    /// </summary>
    public void Dispose()
    {
        IsDisposed = true;

        _smallerTexture?.Dispose();
        _smallerTextureView?.Dispose();
        _stagingTexture?.Dispose();
        _outputDuplication?.Dispose();
        _device?.Dispose();
        GC.Collect();
    }
}

/// <summary>
/// Thrown by CaptureEngine for setup and frame-acquire failures, with the SharpDX exception as
/// InnerException when one is passed.
/// </summary>
[Serializable]
public class CaptureEngineException : Exception
{
    public CaptureEngineException(string message) : base(message)
    {
    }

    public CaptureEngineException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
