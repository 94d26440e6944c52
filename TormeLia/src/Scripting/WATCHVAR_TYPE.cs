/*
 * Kinds of watched script value: plain variable, stack, hashmap or array.
 */
namespace TormeLia.Scripting
{
    public enum WATCHVAR_TYPE {
        VARIABLE,
        STACK,
        HASHMAP,
        ARRAY
    };
}
