using Blazorise;

namespace Elvavex.BlazorAdmin.Components.Modals;

public partial class ModalProgress
{
}
