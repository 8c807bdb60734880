/* Stand-in for Windows' gdi32 CreateRoundRectRgn, which Mono lacks: built by gcc into
   libGdi32.so beside the program. It returns a rectangle region made by libgdiplus
   (GdipCreateRegionRect), which Region.FromHrgn accepts; the corners stay square. */
typedef struct { float X, Y, Width, Height; } GpRectF;
extern int GdipCreateRegionRect(const GpRectF *rect, void **region);

void *CreateRoundRectRgn(int left, int top, int right, int bottom, int widthEllipse, int heightEllipse)
{
    GpRectF rect = { (float)left, (float)top, (float)(right - left), (float)(bottom - top) };
    void *region = 0;
    GdipCreateRegionRect(&rect, &region);
    return region;
}
