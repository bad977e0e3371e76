/*
 * Two prompt dialog field sizes: Regular or Large.
 */
namespace quanerel.norreVan.Widget
{
    public enum PromptDialogFieldType
    {
        Regular,
        Large
    }
}
