// Stands in for Syncfusion's carousel assembly (Syncfusion.SfCarousel.XForms). SetZoneTemperaturePage.xaml
// declares its XML namespace but uses no element of it, so the assembly exists and holds nothing.
