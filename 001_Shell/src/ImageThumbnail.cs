/*
 * Describes one image thumbnail as an observable object: a file, a display size and an image
 * source that starts null, each raising a change notification when changed. Every constructor
 * chains down to the one taking a FileInfo. String paths have forward slashes turned into
 * backslashes, and omitted sizes default to 110 wide by 80 high.
 */
using System.IO;
using System.Windows.Media;

using GalaSoft.MvvmLight;

using SoldeNiaTools.Interfaces;

public sealed class ImageThumbnail : ObservableObject
{
    private readonly IDispatcher _dispatcher;
    private FileInfo _file;
    private ImageSource _imageSource;
    private int _thumbHeight;
    private int _thumbWidth;

    public ImageThumbnail(FileInfo file, int thumbWidth, int thumbHeight, IDispatcher dispatcher)
    {
        ThumbWidth = thumbWidth;
        ThumbHeight = thumbHeight;
        File = file;
        ImageSource = null;
        _dispatcher = dispatcher;
    }

    /// <summary>
    /// A path such as "a/b.png" becomes "a\b.png" before the FileInfo is built.
    /// </summary>
    public ImageThumbnail(string path, int thumbWidth, int thumbHeight, IDispatcher dispatcher)
        : this(new FileInfo(path.Replace('/', '\\')), thumbWidth, thumbHeight, dispatcher)
    { }

    public ImageThumbnail(string path, IDispatcher dispatcher)
        : this(path, 110, 80, dispatcher)
    { }

    public ImageThumbnail(FileInfo file, IDispatcher dispatcher)
        : this(file, 110, 80, dispatcher)
    { }

    /// <summary>
    /// The relative name "thumbnail.png" resolves against the current working directory.
    /// </summary>
    public ImageThumbnail(IDispatcher dispatcher)
        : this("thumbnail.png", 110, 80, dispatcher)
    { }

    public FileInfo File
    {
        get => _file;
        set => Set(ref _file, value);
    }

    public ImageSource ImageSource
    {
        get => _imageSource;
        set => Set(ref _imageSource, value);
    }

    public int ThumbHeight
    {
        get => _thumbHeight;
        set => Set(ref _thumbHeight, value);
    }

    public int ThumbWidth
    {
        get => _thumbWidth;
        set => Set(ref _thumbWidth, value);
    }
}
