/* Stands in for the CAD system's native field dialog (AcFdUi.arx).
   The plug-in reaches AcFdUiInvokeFieldDialog through Mono's dllmap (see src/DataManager.dll.config);
   the managed stand-in (CadApi, Bricscad/FieldDialog.cs) registers the handler that shows the dialog. */

typedef int (*AcFdUiHandler)(void** field, int edit, void* database, void* wnd);

static AcFdUiHandler s_handler;

void AcFdUiSetHandler(AcFdUiHandler handler)
{
	s_handler = handler;
}

int AcFdUiInvokeFieldDialog(void** field, int edit, void* database, void* wnd)
{
	return s_handler ? s_handler(field, edit, database, wnd) : 0;
}
