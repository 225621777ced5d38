/* Plain stand-in for the native splat sorter behind GSplatNative (010): the sort is done for real,
   by depth along the camera direction, in the order the managed GSplatSorter gives (nearer
   first, farther later, equal depths in index order). Built to libgsplat_native.so by 010's csproj. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { float depth; uint32_t index; } entry_t;
typedef struct { uint32_t count; float *centers; entry_t *entries; } sorter_t;

int GSplat_Fibonacci(int n)
{
    int a = 0, b = 1;
    for (int i = 0; i < n; i++) { int t = a + b; a = b; b = t; }
    return a;
}

void *InitSorter(const void *centers, uint32_t stride, uint32_t count)
{
    sorter_t *s = (sorter_t *)calloc(1, sizeof(sorter_t));
    s->count = count;
    s->centers = (float *)malloc(sizeof(float) * 3 * (count ? count : 1));
    s->entries = (entry_t *)malloc(sizeof(entry_t) * (count ? count : 1));
    for (uint32_t i = 0; i < count; i++)
        memcpy(s->centers + (size_t)i * 3, (const uint8_t *)centers + (size_t)i * stride, sizeof(float) * 3);
    return s;
}

void DestroySorter(void *sorter)
{
    sorter_t *s = (sorter_t *)sorter;
    if (!s) return;
    free(s->centers);
    free(s->entries);
    free(s);
}

static int compare_entries(const void *a, const void *b)
{
    const entry_t *x = (const entry_t *)a, *y = (const entry_t *)b;
    if (x->depth != y->depth) return x->depth < y->depth ? -1 : 1;
    return x->index < y->index ? -1 : (x->index > y->index);
}

void Sort(void *sorter, float px, float py, float pz, float dx, float dy, float dz, uint32_t *result, int resultSize)
{
    sorter_t *s = (sorter_t *)sorter;
    if (!s || !result) return;
    for (uint32_t i = 0; i < s->count; i++) {
        const float *c = s->centers + (size_t)i * 3;
        float depth = (c[0] - px) * dx + (c[1] - py) * dy + (c[2] - pz) * dz;
        s->entries[i].depth = depth == depth ? depth : 0.0f; /* NaN centres sort as depth 0 */
        s->entries[i].index = i;
    }
    qsort(s->entries, s->count, sizeof(entry_t), compare_entries);
    uint32_t n = resultSize < 0 ? 0 : ((uint32_t)resultSize < s->count ? (uint32_t)resultSize : s->count);
    for (uint32_t i = 0; i < n; i++) result[i] = s->entries[i].index;
}
