/// <summary>
/// Declares callback delegate shapes for events with no argument, one to three strings, an int, a
/// string array, or one or two generic arguments. Also declares plain enums for Android camera
/// capture modes, license check results, plus-button sizes and annotations, and AdMob banner
/// placements and sizes.
/// </summary>
public delegate void AdAction();
public delegate void AdActionString(string value);
public delegate void AdActionDoubleString(string value1, string value2);
public delegate void AdActionInt(int value);
public delegate void AdActionTripleString(string value1, string value2, string value3);
public delegate void AdActionStrings(string[] value);
public delegate void AdAction<T>(T t);
public delegate void AdAction<T, K>(T t, K k);

// ANDROID

public enum AN_CameraCaptureType { 	Thumbnail, 
    FullSizePhoto 
}



public enum AN_LicenseRequestResult {
	RESULT_LICENSED,
	RESULT_RETRY,
	RESULT_NOT_LICENSED,
	ERROR_CHECK_IN_PROGRESS,
	ERROR_INVALID_PACKAGE_NAME,
	ERROR_INVALID_PUBLIC_KEY,
	ERROR_MISSING_PERMISSION,
	ERROR_NON_MATCHING_UID,
	ERROR_NOT_MARKET_MANAGED,
	ERROR_UNKNOWN
}



public enum AN_PlusBtnSize {
	SIZE_SMALL,	
	SIZE_MEDIUM,
	SIZE_TALL,
	SIZE_STANDARD
}

public enum AN_PlusBtnAnnotation {	
	ANNOTATION_NONE,
	ANNOTATION_BUBBLE,
	ANNOTATION_INLINE
}

/// <summary>
/// None of these enums gives explicit numbers, so declaration order sets each integer value, and
/// reordering changes what any cast or stored int means.
/// </summary>
public enum AdMobAdPlacement
{
    TopLeft,
    TopCenter,
    TopRight,
    Centered,
    BottomLeft,
    BottomCenter,
    BottomRight
}

public enum AdMobAndroidAd
{
    phone320x50,
    tablet300x250,
    tablet468x60,
    tablet728x90,
    smartBanner
}
