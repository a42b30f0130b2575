/* Remplaçant de Security.framework (macOS) : les quatre fonctions d'autorisation que
 * MacOSAdminPrivileges appelle. Les droits d'administrateur sont accordés à un processus root
 * (sur un Mac, après le mot de passe) ; l'outil est vraiment lancé avec ses arguments. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/wait.h>
#include <unistd.h>

#define errAuthorizationSuccess 0
#define errAuthorizationInvalidRef -60002
#define errAuthorizationDenied -60005
#define errAuthorizationToolExecuteFailure -60031

typedef struct { int cree; } Autorisation;
typedef struct { const char *name; size_t valueLength; void *value; uint32_t flags; } AuthorizationItem;
typedef struct { uint32_t count; AuthorizationItem *items; } AuthorizationItemSet;

int32_t AuthorizationCreate(const void *rights, const void *environment, uint32_t flags, Autorisation **authorization)
{
	*authorization = malloc(sizeof(Autorisation));
	(*authorization)->cree = 1;
	return errAuthorizationSuccess;
}

/* un ensemble vide réussit sans rien demander ni accorder, comme sur macOS */
int32_t AuthorizationCopyRights(Autorisation *authorization, const AuthorizationItemSet *rights, const void *environment, uint32_t flags, void *authorizedRights)
{
	if (authorization == NULL) return errAuthorizationInvalidRef;
	if (rights == NULL || rights->count == 0) return errAuthorizationSuccess;
	return geteuid() == 0 ? errAuthorizationSuccess : errAuthorizationDenied;
}

int32_t AuthorizationFree(Autorisation *authorization, uint32_t flags)
{
	if (authorization == NULL) return errAuthorizationInvalidRef;
	free(authorization);
	return errAuthorizationSuccess;
}

/* arguments : tableau terminé par NULL, comme sur macOS */
int32_t AuthorizationExecuteWithPrivileges(Autorisation *authorization, const char *pathToTool, uint32_t options, char *const *arguments, FILE **communicationsPipe)
{
	if (authorization == NULL) return errAuthorizationInvalidRef;
	if (geteuid() != 0) return errAuthorizationDenied;
	int nombre = 0;
	while (arguments != NULL && arguments[nombre] != NULL) nombre++;
	char **argv = calloc(nombre + 2, sizeof(char *));
	argv[0] = (char *)pathToTool;
	for (int i = 0; i < nombre; i++) argv[i + 1] = arguments[i];
	pid_t pid = fork();
	if (pid == 0)
	{
		execv(pathToTool, argv);
		_exit(127);
	}
	free(argv);
	int statut = 0;
	if (pid < 0 || waitpid(pid, &statut, 0) < 0) return errAuthorizationToolExecuteFailure;
	return WIFEXITED(statut) && WEXITSTATUS(statut) == 0 ? errAuthorizationSuccess : errAuthorizationToolExecuteFailure;
}
