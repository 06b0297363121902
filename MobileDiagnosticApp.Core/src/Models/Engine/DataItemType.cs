namespace MobileDiagnosticApp.Core.Models.Engine
{
    /// <summary>
    /// Wire types for data items. Values are implicit, so the member order sets each number and
    /// must not change.
    /// </summary>
    public enum DataItemType
    {
        /// <summary>
        /// No type
        /// </summary>
        t_null,

        /// <summary>
        /// Unsigned 1 byte integer 0 - 255
        /// </summary>
        t_uint1,

        /// <summary>
        /// Unsigned 2 byte integer 0 - 65,535
        /// </summary>
        t_uint2,

        /// <summary>
        /// Unsigned 3 byte integer 0 - 16,777,215
        /// </summary>
        t_uint3,

        /// <summary>
        /// Unsigned 4 byte integer 0 - 4,294,967,295
        /// </summary>
        t_uint4,

        /// <summary>
        /// Unsigned 8 byte integer 0 - 18,446,744,073,709,551,615
        /// </summary>
        t_uint8,

        /// <summary>
        /// Signed 1 byte integer -128 - 127
        /// </summary>
        t_sint1,

        /// <summary>
        /// Signed 2 byte integer -32,768 - 32,767
        /// </summary>
        t_sint2,

        /// <summary>
        /// Signed 3 byte integer -8,388,608 - 8,388,607
        /// </summary>
        t_sint3,

        /// <summary>
        /// Signed 4 byte integer -2,147,483,648 - 2,147,483,647
        /// </summary>
        t_sint4,

        /// <summary>
        /// Signed 8 byte integer -9,223,372,036,854,775,808 -
        /// 9,223,372,036,854,775,807
        /// </summary>
        t_sint8,

        /// <summary>
        /// Boolean value true(1) or false(0)
        /// </summary>
        t_boolean,

        /// <summary>
        /// Null terminated ASCII character string
        /// </summary>
        t_string,

        /// <summary>
        /// bit field where each bit represents something, could be up to
        /// 128 bits
        /// </summary>
        t_Flag,

        /// <summary>
        /// same as uint1
        /// </summary>
        t_8bit,

        /// <summary>
        /// same as uint2
        /// </summary>
        t_16bit
    }
}
