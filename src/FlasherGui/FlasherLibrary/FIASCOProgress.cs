/*
 * Progress callback given to the native library during package opening and image flashing.
 */
namespace FlasherGui.FlasherLibrary {
    public delegate bool ProgressListener(double progress);
}
