/*
 * Names HRESULT failure codes from media capture as unsigned values; each trailing comment gives
 * the decimal form.
 */
using System;

namespace Com.Zenvelin.AppInteraction.UIControls
{
    public enum MediaCaptureFailCode : UInt32
    {
        Occupation = 0xC00D3704,//3222091524
        UnExist = 0xC00D3EA2,//3222093474
        ArgumError = 0x80070057,//2147942487
        OutofMemery = 0x8007000E,//2147942414
        NotAccess = 0x80070005//2147942405
    }
}
