namespace Meldania.Ad {
    // The packing of an ad's content file.
    public enum AdContentFileType {
        None,
        SevenZip
    }
}
