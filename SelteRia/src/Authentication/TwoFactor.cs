/*
 * Declares the empty TwoFactor class, which has no fields or methods.
 */
using Microsoft.EntityFrameworkCore;

namespace SelteRia.Authentication
{
    public class TwoFactor
    {

    }
}
