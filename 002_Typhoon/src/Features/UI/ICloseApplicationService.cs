/*
 * One-method contract for closing the running application.
 */
namespace Typhoon.Features.UI;

public interface ICloseApplicationService
{
    void Close();
}
