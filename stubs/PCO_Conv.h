/* The structures and calls of the converter stand-in libPCO_Conv.so that the convert dialog
 * stand-in libPCO_CDlg.so uses too; laid out as PCO_ConvertStructures in C#. */
#ifndef PCO_CONV_H
#define PCO_CONV_H

#define PCO_CONV_ERR_HANDLE ((int)0xA0000001)   /* no such converter or dialog */
#define PCO_CONV_ERR_VALUE  ((int)0xA0000002)   /* a value out of range */

typedef struct {
    double da11, da12, da13, da21, da22, da23, da31, da32, da33;
} PCO_ColorCoeff;

typedef struct {
    unsigned short wSize, wDummy;
    int iConversionFactor, iDataBits, iSensorInfoBits, iDarkOffset;
    unsigned int dwzzDummy0;
    PCO_ColorCoeff strColorCoeff;
    int iCamNum;
    void *hCamera;
} PCO_SensorInfo;

typedef struct {
    unsigned short wSize, wDummy;
    int iScale_min, iScale_max, iColor_temp, iColor_tint;
} PCO_Display;

int PCO_ConvertGetDisplay(void *handle, PCO_Display *display);
int PCO_ConvertSetDisplay(void *handle, PCO_Display *display);

#endif
