# Stand-in for the Wireface app: says that it started, with its arguments.
import sys

print("Wireface started with", sys.argv[1:])
