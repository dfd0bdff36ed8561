// The kind of device, from the screen's size in inches.
public enum DeviceType {
    UnknownDevice,
    Phone,
    Tablet
}
