/*
 * Three states an install action can be in: ready, uninstall or install.
 */
namespace EvreRix.Models
{
    public enum InstallState { Ready, Uninstall, Install }
}
