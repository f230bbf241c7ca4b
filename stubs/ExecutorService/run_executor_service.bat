#!/bin/sh
# Stand-in start of the executor service (the maker's translator runner), as ExecutorServiceProxy starts it:
# run_executor_service.bat <pipe name> "<log dir>" <time> "<custom component dir>" 1>>"<log file>" 2>>&1
# Under Mono the proxy runs this file itself, so it is a shell script; the redirections meant for cmd.exe
# arrive as arguments and are done here. exec keeps the process the proxy waits for and ends.
case "$5" in 1\>\>*) exec >>"${5#1>>}" 2>&1 ;; esac
exec mono "$(dirname "$0")/ExecutorService.exe" "$1" "$2" "$3" "$4"
