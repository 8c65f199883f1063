/*
 * Wraps any response value in one object-typed property named D.
 */
namespace SelteRia.Model;

public class ResponseData
{
    public object D { get; set; }
}
