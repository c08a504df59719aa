/*
 * Image kinds in a package; FlasherLib flashes BL_Primary through RootFS.
 */
namespace FlasherGui.FlasherLibrary {
    public enum ImageType {
        Invalid = 0xff,
        BL_Primary = 0,
        BL_Secondary,
        Config,
        Kernel,
        InitFS,
        RootFS,
        Cold = 32
    }
}
