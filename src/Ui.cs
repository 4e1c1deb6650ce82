/*
 * Fixed pixel layout for an 860 by 560 window in client coordinates. It covers the header and
 * frame edges, the background crop focus, and rectangles for the header buttons, logo, play
 * controls, status bar and drawer.
 */
using System.Drawing;

internal static class Ui {
	public const int Width = 860;
	public const int Height = 560;
	public const int HeaderHeight = 40;
	public const int FrameTop = 40;
	public const int FrameBottom = 553;
	public const int ArtTop = 42;
	public const int FrameLeft = 3;
	public const int FrameRight = 856;
	public const int CornerSize = 120;

	/// <summary>
	/// Fractions in the 0 to 1 form that Skin.Cover takes: 0.5 centres the crop horizontally, and 0
	/// keeps the top edge.
	/// </summary>
	public const float BackgroundFocusX = 0.50f;
	public const float BackgroundFocusY = 0.00f;

	/// <summary>
	/// Header buttons sit in the 40 px header band, between y 4 and 36.
	/// </summary>
	public static readonly Rectangle Site = new Rectangle(43, 4, 39, 32);
	public static readonly Rectangle Notes = new Rectangle(86, 4, 39, 32);
	public static readonly Rectangle Settings = new Rectangle(129, 4, 39, 32);
	public static readonly Rectangle Minimize = new Rectangle(770, 4, 36, 32);
	public static readonly Rectangle Close = new Rectangle(811, 4, 36, 32);

	public static readonly Rectangle TopOrnament = new Rectangle(300, 6, 260, 58);

	public static readonly Rectangle Logo = new Rectangle(44, 54, 330, 214);

	public static readonly Rectangle Recheck = new Rectangle(486, 412, 140, 43);
	public static readonly Rectangle Play = new Rectangle(632, 388, 216, 72);

	/// <summary>
	/// ServerDot, PeopleIcon, StatusText and Track all lie inside this bar, which spans x 14 to 846
	/// and y 466 to 552.
	/// </summary>
	public static readonly Rectangle StatusBar = new Rectangle(14, 466, 832, 86);
	public static readonly Rectangle ServerDot = new Rectangle(36, 504, 10, 10);
	public const int ServerTextX = 52;
	public const int DividerX = 180;
	public const int PlayersX = 222;
	public static readonly Rectangle PeopleIcon = new Rectangle(192, 499, 24, 20);
	public static readonly Rectangle StatusText = new Rectangle(352, 485, 476, 18);
	public static readonly Rectangle Track = new Rectangle(344, 507, 490, 18);

	public static readonly Rectangle Drawer = new Rectangle(16, 48, 430, 402);
}
