/* Stand-in for WMPE.dll, which does not exist here. GetWindowsMediaPlayer(hwnd) asks the WMPLib
 * stand-in in the Stubs assembly for a new player through Mono's embedding API, and returns the COM
 * interface pointer that WindowsMediaPlayerClass.CreateForWindow gives for it. The mono executable
 * exports these functions, so this library links to no Mono library. */
#include <stddef.h>

extern void *mono_image_loaded(const char *name);
extern void *mono_class_from_name(void *image, const char *name_space, const char *name);
extern void *mono_class_get_method_from_name(void *klass, const char *name, int param_count);
extern void *mono_runtime_invoke(void *method, void *obj, void **params, void **exc);
extern void *mono_object_unbox(void *obj);

void *GetWindowsMediaPlayer(void *hwnd)
{
	void *image = mono_image_loaded("Stubs");
	void *klass = image ? mono_class_from_name(image, "WMPLib", "WindowsMediaPlayerClass") : NULL;
	void *method = klass ? mono_class_get_method_from_name(klass, "CreateForWindow", 1) : NULL;
	void *exc = NULL, *args[1] = { &hwnd };
	void *player = method ? mono_runtime_invoke(method, NULL, args, &exc) : NULL;
	return player && !exc ? *(void **) mono_object_unbox(player) : NULL;
}
