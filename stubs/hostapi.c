/*
 * Stand-in for the host program and the operating system: the functions that vee2net
 * imports and calls, built into libhostapi.so. The memory, string and symbol-table
 * functions do the real work with the C library; strchr and strrchr are the C library's
 * own, found through this library's link to it. The window, device and C runtime calls
 * of the host are plain stand-ins: those given a host record keep what they receive in
 * it, the others print one line to stderr.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

/* The host's record of a view and of its model (one record here): what it received. */
typedef struct hostView {
	void *windowHandle;	/* from WndHandleCreated */
	char *text;		/* a copy of the text from StrDotNet */
	int length;
} hostView;

/* An assembly's symbol table: its namespaces (names copied) and its types (names kept). */
typedef struct symbol {
	struct symbol *next;
	char *name;
	void *typeHandle;
} symbol;

typedef struct symbolTable {
	symbol *namespaces;
	symbol *types;
} symbolTable;

void *sc_malloc(int size) { return malloc(size); }
void *sc_calloc(int count, int size) { return calloc(count, size); }
void *sc_free(void *memory) { free(memory); return NULL; }
void *new(unsigned size) { return calloc(1, size); }
void delete(void *memory) { free(memory); }

char *strcopy(const char *text) { return text ? strdup(text) : NULL; }
int stricmp(const char *first, const char *second) { return strcasecmp(first, second); }
short strimatch(const char *first, const char *second) { return strcasecmp(first, second) == 0; }

char *sc_strncpy(char *destination, const char *source, int count)
{
	if (destination == NULL)
		destination = malloc(count + 1);
	memcpy(destination, source, count);
	destination[count] = 0;
	return destination;
}

void *createAssemblySymbolTable(void) { return calloc(1, sizeof(symbolTable)); }

static void addSymbol(symbol **list, char *name, void *typeHandle)
{
	symbol *entry = calloc(1, sizeof(symbol));
	entry->name = name;
	entry->typeHandle = typeHandle;
	entry->next = *list;
	*list = entry;
}

void addNamespaceSymbolToAssemblySymbolTable(symbolTable *table, const char *namespaceName)
{
	addSymbol(&table->namespaces, strdup(namespaceName), NULL);
}

void addTypeSymbolToAssemblySymbolTable(symbolTable *table, char *typeName, void *typeHandle)
{
	addSymbol(&table->types, typeName, typeHandle);
}

void removeTypeSymbolFromAssemblySymbolTable(symbolTable *table, const char *typeName)
{
	for (symbol **entry = &table->types; *entry != NULL; entry = &(*entry)->next) {
		if (strcmp((*entry)->name, typeName) == 0) {
			symbol *removed = *entry;
			*entry = removed->next;
			free(removed);
			return;
		}
	}
}

void StrDotNet(hostView *model, const char *text, int length)
{
	free(model->text);
	model->text = strdup(text);
	model->length = length;
}

void WndHandleCreated(hostView *view, void *windowHandle) { view->windowHandle = windowHandle; }

int SendMessageA(void *window, unsigned message, unsigned wParam, int lParam)
{
	fprintf(stderr, "SendMessageA(%p, %u, %u, %d)\n", window, message, wParam, lParam);
	return 0;
}

void *SetFocus(void *window)
{
	fprintf(stderr, "SetFocus(%p)\n", window);
	return NULL;
}

void reportCaution(const char *message) { fprintf(stderr, "reportCaution: %s\n", message); }

int _DllMainCRTStartup(void *instance, unsigned reason, void *reserved)
{
	fprintf(stderr, "_DllMainCRTStartup(reason %u)\n", reason);
	return 1;
}

int InterlockedExchange(int *target, int value) { return __atomic_exchange_n(target, value, __ATOMIC_SEQ_CST); }
void Sleep(unsigned milliseconds) { usleep(milliseconds * 1000); }
