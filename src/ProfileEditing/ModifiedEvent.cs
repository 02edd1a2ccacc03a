/*
 * Delegate for modification notifications, passing the sender and ModifiedEventArgs.
 */
namespace QuavoVan.Common.ProfileEditing
{
  public delegate void ModifiedEvent(object sender, ModifiedEventArgs eventArgs);
}
