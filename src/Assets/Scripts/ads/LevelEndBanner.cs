/*
 * Declares LevelEndBanner as a StaticField subclass with no members of its own.
 */
using GoogleMobileAds.Api;

internal class LevelEndBanner : StaticField<LevelEndBanner> {

}
