namespace Broadcast.AddIn.Controls.Function.Assistants
{
}
