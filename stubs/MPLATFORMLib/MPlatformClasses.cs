// Stand-in for the video renderer's COM classes (a host program): plain objects.
namespace MPLATFORMLib
{
    public class MFileClass
    {
    }

    public class MPreviewClass
    {
    }
}
