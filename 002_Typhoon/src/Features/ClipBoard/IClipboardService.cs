/*
 * One-method contract for copying a string to the clipboard.
 */
namespace Typhoon.Features.ClipBoard;

public interface IClipBoardService
{
    void CopyTextToClipBoard(string text);
}
