/*
 * Declares a HID device record that points to the next record through a raw pointer, and a button
 * enum in which the numbered names share values with the shape and direction names.
 */
using System;

#pragma warning disable 109

struct hid_device_info {
	public string path;
	public ushort vendor_id;
	public ushort product_id;
	public string serial_number;
	public ushort release_number;
	public string manufacturer_string;
	public string product_string;
	public ushort usage_page;
	public ushort usage;
	public int interface_number;
	public IntPtr next;
}

namespace HoloPlay {
  public enum ButtonType { SQUARE = 0, ONE = 0, LEFT = 1, TWO = 1, RIGHT = 2, THREE = 2, CIRCLE = 3, FOUR = 3, HOME = 4};
}
